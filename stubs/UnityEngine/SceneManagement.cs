// Unity stand-in: scenes by name; engine scenes are not written, so every scene loads empty.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists in this stub; Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode
    {
        Single = 0,
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        public int handle => _handle;
        public string name => SceneManager.NameOf(_handle);
        public bool Equals(Scene other) => _handle == other._handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => _handle;
    }

    /// <summary>
    /// Loads finish at the start of the next frame. A Single load destroys every root object that is
    /// not DontDestroyOnLoad, then opens the new (empty) scene and raises sceneLoaded, where the host
    /// may build the scene's content.
    /// </summary>
    public class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;
        private const string InitialSceneName = "Main";
        private static readonly Dictionary<int, string> s_scenes = new Dictionary<int, string> { { 1, InitialSceneName } };
        private static readonly List<KeyValuePair<string, LoadSceneMode>> s_pending = new List<KeyValuePair<string, LoadSceneMode>>();
        private static readonly List<AsyncOperation> s_pendingOps = new List<AsyncOperation>();
        private static int s_activeHandle = 1;
        private static int s_nextHandle = 2;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static int ActiveHandle => s_activeHandle;

        internal static string NameOf(int handle)
        {
            if (handle == DontDestroyOnLoadHandle)
            {
                return "DontDestroyOnLoad";
            }
            return s_scenes.TryGetValue(handle, out string name) ? name : null;
        }

        public static Scene GetActiveScene() => new Scene(s_activeHandle);

        /// <summary>
        /// Any name is queued here, while Unity logs an error and loads nothing for a scene that is
        /// not in the build.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
            s_pendingOps.Add(null);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            s_pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
            s_pendingOps.Add(operation);
            return operation;
        }

        internal static void ProcessPendingLoads()
        {
            var loads = s_pending.ToArray();
            var operations = s_pendingOps.ToArray();
            s_pending.Clear();
            s_pendingOps.Clear();
            for (int i = 0; i < loads.Length; i++)
            {
                Load(loads[i].Key, loads[i].Value);
                if (operations[i] != null)
                {
                    operations[i]._done = true;
                }
            }
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                Lifecycle.DestroyRoots(go => go._sceneHandle != DontDestroyOnLoadHandle);
                s_scenes.Clear();
            }
            int handle = s_nextHandle++;
            s_scenes[handle] = sceneName;
            if (mode == LoadSceneMode.Single)
            {
                s_activeHandle = handle;
                Time.OnLevelLoaded();
            }
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }

        internal static void Reset()
        {
            s_scenes.Clear();
            s_scenes[1] = InitialSceneName;
            s_pending.Clear();
            s_pendingOps.Clear();
            s_activeHandle = 1;
            s_nextHandle = 2;
        }
    }
}

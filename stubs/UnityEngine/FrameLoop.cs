// Unity stand-in: the frame loop the host runs (FrameLoop), the message calls Unity makes (Lifecycle) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The host's entry: plays Unity's part by running frames. Each frame: time advances by FrameStep,
    /// pending scene loads finish, Start runs for new behaviours, then Update,
    /// coroutines, LateUpdate, canvas update, WaitForEndOfFrame coroutines and deferred Destroy.
    /// </summary>
    public static class FrameLoop
    {
        /// <summary>Seconds of game time per frame (before Time.timeScale); 1/60 by default.</summary>
        public static float FrameStep { get; set; } = 1f / 60f;

        /// <summary>True once Application.Quit has been carried out; no more frames run until Reset.</summary>
        public static bool HasQuit { get; private set; }

        internal static bool QuitRequested { get; set; }

        /// <summary>
        /// Opens the start scene the host built with its roots inactive: every root becomes active before
        /// the first Awake, then Awake and OnEnable run root by root, as when Unity loads a scene.
        /// </summary>
        public static void OpenScene(params GameObject[] roots)
        {
            foreach (GameObject root in roots)
            {
                root._activeSelf = true;
            }
            foreach (GameObject root in roots)
            {
                Lifecycle.OnHierarchyActivated(root);
            }
        }

        /// <summary>Runs up to count frames; returns how many ran (fewer when the application quits).</summary>
        public static int RunFrames(int count)
        {
            int ran = 0;
            while (ran < count && !HasQuit)
            {
                Lifecycle.Step();
                ran++;
            }
            return ran;
        }

        /// <summary>Destroys every object and clears time, scenes and coroutines, for a fresh start.</summary>
        public static void Reset()
        {
            Lifecycle.DestroyAll();
            Coroutines.Clear();
            Time.Reset();
            SceneManager.Reset();
            HasQuit = false;
            QuitRequested = false;
        }

        internal static void CarryOutQuit()
        {
            QuitRequested = false;
            Lifecycle.Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
            Lifecycle.DestroyAll();
            HasQuit = true;
        }
    }

    /// <summary>Calls Unity's messages on behaviours by reflection, keeps the object registry and the Destroy queue.</summary>
    internal static class Lifecycle
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Destroyed objects leave the registry at the end of the frame; AllGameObjects skips them.</summary>
        public static void RegisterGameObject(GameObject go) => s_objects.Add(go);

        public static IEnumerable<GameObject> AllGameObjects()
        {
            for (int i = 0; i < s_objects.Count; i++)
            {
                if (!s_objects[i]._destroyed)
                {
                    yield return s_objects[i];
                }
            }
        }

        public static void RegisterComponent(Component c)
        {
            if (c is Behaviour b)
            {
                s_behaviours.Add(b);
            }
        }

        public static void RegisterTree(GameObject root)
        {
            foreach (Component c in root._components)
            {
                RegisterComponent(c);
            }
            foreach (Transform child in root._transform._children)
            {
                RegisterTree(child._gameObject);
            }
        }

        public static void ScheduleDestroy(Object obj, float time) => s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (s_messages.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Behaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length <= 1)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_messages[(type, name)] = found;
            return found;
        }

        /// <summary>Outside play mode only [ExecuteInEditMode] scripts (and the engine's own components) get messages.</summary>
        private static bool CanRun(Behaviour b)
        {
            Type type = b.GetType();
            return Application.isPlaying || type.Assembly == typeof(Object).Assembly || type.IsDefined(typeof(ExecuteInEditMode), false);
        }

        public static object Send(Behaviour b, string message, object arg = null)
        {
            if (b._destroyed || !CanRun(b))
            {
                return null;
            }
            MethodInfo method = FindMessage(b.GetType(), message);
            if (method == null)
            {
                return null;
            }
            int count = method.GetParameters().Length;
            if (count == 1 && arg == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(b, count == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        public static void Awaken(Behaviour b)
        {
            if (b._awoken || b._destroyed)
            {
                return;
            }
            b._awoken = true;
            Send(b, "Awake");
            if (!b._destroyed && b.enabled && b._gameObject.activeInHierarchy)
            {
                Enable(b);
            }
        }

        public static void Enable(Behaviour b)
        {
            if (b._enableSent || b._destroyed)
            {
                return;
            }
            b._enableSent = true;
            Send(b, "OnEnable");
        }

        public static void Disable(Behaviour b)
        {
            if (!b._enableSent)
            {
                return;
            }
            b._enableSent = false;
            Send(b, "OnDisable");
        }

        /// <summary>Sends OnEnable/OnDisable (and a first Awake) below root when its activeInHierarchy changed.</summary>
        public static void OnActiveChanged(GameObject root, bool wasActive)
        {
            bool isActive = root.activeInHierarchy;
            if (wasActive && !isActive)
            {
                OnHierarchyDeactivated(root);
            }
            else if (!wasActive && isActive)
            {
                OnHierarchyActivated(root);
            }
        }

        public static void OnHierarchyActivated(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go._components.ToArray())
                {
                    if (c is Behaviour b && !b._awoken)
                    {
                        Awaken(b);
                    }
                    else if (c is Behaviour enabled && enabled.enabled && go.activeInHierarchy)
                    {
                        Lifecycle.Enable(enabled);
                    }
                }
            }
        }

        public static void OnHierarchyDeactivated(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                foreach (Component c in go._components.ToArray())
                {
                    if (c is Behaviour b)
                    {
                        Disable(b);
                        if (b is MonoBehaviour mb)
                        {
                            Coroutines.StopWhere(co => co._owner == mb);
                        }
                    }
                }
            }
        }

        public static void OnBehaviourDestroyed(Behaviour b)
        {
            Disable(b);
            if (b._awoken)
            {
                Send(b, "OnDestroy");
            }
            if (b is MonoBehaviour mb)
            {
                Coroutines.StopWhere(co => co._owner == mb);
            }
        }

        /// <summary>The root and its descendants whose own active flag is set (the part a change of root reaches).</summary>
        private static List<GameObject> Subtree(GameObject root)
        {
            var result = new List<GameObject> { root };
            for (int i = 0; i < result.Count; i++)
            {
                foreach (Transform child in result[i]._transform._children)
                {
                    if (child._gameObject._activeSelf)
                    {
                        result.Add(child._gameObject);
                    }
                }
            }
            return result;
        }

        public static void Broadcast(string message, object arg)
        {
            foreach (Behaviour b in s_behaviours.ToArray())
            {
                if (b is MonoBehaviour && b._awoken && !b._destroyed && b._gameObject.activeInHierarchy)
                {
                    Send(b, message, arg);
                }
            }
        }

        public static void Step()
        {
            Time.BeginFrame(FrameLoop.FrameStep);
            SceneManager.ProcessPendingLoads();

            for (int i = 0; i < s_behaviours.Count; i++)
            {
                Behaviour b = s_behaviours[i];
                if (!b._destroyed && b._enableSent && !b._started)
                {
                    b._started = true;
                    if (Send(b, "Start") is IEnumerator routine && b is MonoBehaviour mb && mb.isActiveAndEnabled)
                    {
                        Coroutines.Start(mb, routine, "Start");
                    }
                }
            }
            // No FixedUpdate or OnGUI message is sent in this frame, unlike Unity.
            SendToStarted("Update");
            Coroutines.ResumeFramePhase();
            SendToStarted("LateUpdate");
            Canvas.UpdateRootCanvases();
            Coroutines.ResumeEndOfFrame();
            // An object given to Destroy with no delay lives on through LateUpdate, the canvas
            // update and end-of-frame coroutines and is removed only here, whereas Unity destroys
            // it after the Update loop and before rendering.
            ProcessDestroyQueue();
            s_objects.RemoveAll(go => go._destroyed);
            s_behaviours.RemoveAll(b => b._destroyed);
            if (FrameLoop.QuitRequested)
            {
                FrameLoop.CarryOutQuit();
            }
        }

        private static void SendToStarted(string message)
        {
            int count = s_behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                Behaviour b = s_behaviours[i];
                if (!b._destroyed && b._enableSent && b._started)
                {
                    Send(b, message);
                }
            }
        }

        private static void ProcessDestroyQueue()
        {
            var later = new List<KeyValuePair<Object, float>>();
            for (int i = 0; i < s_destroyQueue.Count; i++)
            {
                KeyValuePair<Object, float> entry = s_destroyQueue[i];
                if (entry.Value <= Time.time)
                {
                    entry.Key.DestroyNow();
                }
                else
                {
                    later.Add(entry);
                }
            }
            s_destroyQueue.Clear();
            s_destroyQueue.AddRange(later);
        }

        /// <summary>Destroys every root object, or only the roots of one scene, right away.</summary>
        public static void DestroyRoots(Predicate<GameObject> match)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go._destroyed && go._transform._parent == null && match(go))
                {
                    go.DestroyNow();
                }
            }
        }

        public static void DestroyAll()
        {
            DestroyRoots(go => true);
            s_destroyQueue.Clear();
            s_objects.Clear();
            s_behaviours.Clear();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        internal readonly string _methodName;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal int _yieldFrame;
        internal int _endOfFrame;
        internal float _resumeTime;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            _owner = owner;
            _root = routine;
            _methodName = methodName;
            _stack.Push(routine);
        }
    }

    /// <summary>
    /// Has no completed event and no allowSceneActivation, both of which Unity's AsyncOperation
    /// offers.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> _isDone;
        internal Func<float> _progress;
        internal bool _done;

        public bool isDone => _isDone != null ? _isDone() : _done;
        public float progress => isDone ? 1f : _progress != null ? _progress() : 0f;
        public int priority { get; set; }
    }

    /// <summary>Coroutine scheduler: a coroutine runs to its first yield at once, then resumes as its yield says.</summary>
    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_running = new List<Coroutine>();
        private static bool s_inEndOfFrame;

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine(owner, routine, methodName);
            s_running.Add(co);
            Advance(co);
            return co;
        }

        public static void Stop(Coroutine co) => StopWhere(c => c == co);

        public static void StopWhere(Predicate<Coroutine> match)
        {
            foreach (Coroutine co in s_running.ToArray())
            {
                if (!co._done && match(co))
                {
                    Finish(co, true);
                }
            }
        }

        public static void Clear()
        {
            StopWhere(co => true);
            s_running.Clear();
        }

        private static void Finish(Coroutine co, bool dispose)
        {
            co._done = true;
            while (dispose && co._stack.Count > 0)
            {
                try
                {
                    (co._stack.Pop() as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            co._stack.Clear();
        }

        private static void Advance(Coroutine co)
        {
            while (!co._done)
            {
                IEnumerator top = co._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co, true);
                    return;
                }
                if (co._done)
                {
                    return;
                }
                if (!moved)
                {
                    co._stack.Pop();
                    if (co._stack.Count == 0)
                    {
                        Finish(co, false);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co._stack.Push(nested);
                    continue;
                }
                co._wait = current;
                co._yieldFrame = Time.frameCount;
                co._endOfFrame = s_inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                if (current is WaitForSeconds wait)
                {
                    co._resumeTime = Time.time + wait._seconds;
                }
                return;
            }
        }

        private static bool IsReady(Coroutine co)
        {
            switch (co._wait)
            {
                case WaitForEndOfFrame _:
                    return false;
                case WaitForSeconds _:
                    return Time.frameCount > co._yieldFrame && Time.time >= co._resumeTime;
                case Coroutine other:
                    return other._done;
                case AsyncOperation operation:
                    return Time.frameCount > co._yieldFrame && operation.isDone;
                default:
                    return Time.frameCount > co._yieldFrame;
            }
        }

        private static bool OwnerGone(Coroutine co)
        {
            bool gone = co._owner._destroyed || !co._owner._gameObject.activeInHierarchy;
            if (gone)
            {
                Finish(co, true);
            }
            return gone;
        }

        public static void ResumeFramePhase()
        {
            int count = s_running.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine co = s_running[i];
                if (!co._done && IsReady(co) && !OwnerGone(co))
                {
                    Advance(co);
                }
            }
        }

        public static void ResumeEndOfFrame()
        {
            s_inEndOfFrame = true;
            try
            {
                int count = s_running.Count;
                for (int i = 0; i < count; i++)
                {
                    Coroutine co = s_running[i];
                    if (!co._done && co._wait is WaitForEndOfFrame && co._endOfFrame <= Time.frameCount && !OwnerGone(co))
                    {
                        Advance(co);
                    }
                }
            }
            finally
            {
                s_inEndOfFrame = false;
            }
            s_running.RemoveAll(co => co._done);
        }
    }

    public class Time
    {
        /// <summary>
        /// This real clock starts when Time is first used and Reset does not restart it, so
        /// realtimeSinceStartup counts from then rather than from application start as in Unity.
        /// </summary>
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private static float s_levelLoadTime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;
        public static float timeSinceLevelLoad => time - s_levelLoadTime;

        /// <summary>
        /// Each frame advances by the fixed step given, not by real elapsed time, and
        /// maximumDeltaTime is never applied. Unity instead measures the frame and caps deltaTime
        /// at maximumDeltaTime before scaling. Example: a FrameStep of 1/60 with timeScale 0.5
        /// gives deltaTime 1/120, whatever the wall clock did.
        /// </summary>
        internal static void BeginFrame(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }

        internal static void OnLevelLoaded() => s_levelLoadTime = time;

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
            s_levelLoadTime = 0f;
        }
    }
}

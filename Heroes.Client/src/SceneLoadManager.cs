/*
 * Loads scenes asynchronously one at a time and keeps their UI in a persistent, inactive cache. A
 * load registers the scene name, waits on the shared _isActivating flag and starts the load.
 * FinishLoading then polls until it is done, moves every root Canvas under a cache child named
 * after the active scene, and deactivates them. Lookups and cleanup work on that cache by scene
 * name, and waiting counts let don't-cache scenes be dropped once nothing waits on them.
 */
using log4net;
using UnityEngine;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.UI;

public class SceneLoadManager : MonoBehaviour
{
    public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    const LoadSceneMode defaultMode = LoadSceneMode.Single;
    /// <summary>
    /// Set while one load is between starting and finishing, so only one AsyncOperation runs at a
    /// time; ProcessKilledLoadingCoroutines also clears it.
    /// </summary>
    static bool _isActivating;

    public SceneLoadManager()
    {
    }

    private static GameObject _cacheRoot;

    /// <summary>
    /// Created on first use. It is inactive so cached canvases stay inactive, and it is kept across
    /// loads so the cache survives LoadSceneMode.Single.
    /// </summary>
    private static GameObject GetCacheRoot()
    {
        if (_cacheRoot == null)
        {
            _cacheRoot = new GameObject("Cache");
            _cacheRoot.RequireComponent<RectTransform>();
            _cacheRoot.SetActive(false);
            GameObject.DontDestroyOnLoad(_cacheRoot);
        }
        return _cacheRoot;
    }

    /// <summary>
    /// A key with a null value means the scene is queued but its load hasn't started yet.
    /// </summary>
    static Dictionary<string, AsyncOperation> _loadingScenes = new Dictionary<string, AsyncOperation>();
    static Dictionary<string, int> _loadingScenesWaitings = new Dictionary<string, int>();

    static HashSet<string> _dontClenaup = new HashSet<string>();
    static HashSet<string> _dontCache = new HashSet<string>();

    public static void ChangeLoadingScenesWaiting(string sceneName, int value)
    {
        // When the resulting count for a don't-cache scene reaches zero, its cached copy is
        // destroyed.
        int newValue = _loadingScenesWaitings.AddOrUpdate(sceneName, (x) => x + value);
        if (newValue == 0 && IsDontCache(sceneName))
        {
            CleanupCache(sceneName);
        }
    }

    public static IEnumerator ProcessKilledLoadingCoroutines()
    {
        // Iterates a copy of the keys because FinishLoading removes entries. Scenes still queued
        // with a null operation are skipped and just dropped by the Clear.
        foreach (string sceneName in new List<string>(_loadingScenes.Keys))
        {
            if (_loadingScenes[sceneName] != null)
            {
                yield return FinishLoading(sceneName);
            }
        }
        _loadingScenes.Clear();
        _isActivating = false;
    }

    public static void CleanupCache(string scene)
    {
        Transform found = GetCacheRoot().transform.FindChild(scene);
        Utils.Destroy(found);
    }

    public static void CleanupCache(bool full)
    {
        if (full)
        {
            List<string> activeScenes = new List<string>();
            GameObject cacheRoot = GetCacheRoot();
            // Names are gathered first so the destroys in the second loop don't disturb the child
            // indices being read.
            for (int sceneIndex = 0; sceneIndex < GetCacheRoot().transform.childCount; ++sceneIndex)
            {
                activeScenes.Add(cacheRoot.transform.GetChild(sceneIndex).name);
            }

            foreach (string sceneName in activeScenes)
            {
                if (_dontClenaup.Contains(sceneName))
                {
                    continue;
                }
                CleanupCache(sceneName);
            }
        }

        // Runs even when full is false, so this call alone releases unused assets.
        GameEngine.Instance().UnloadUnusedAssets();
    }

    public static void SetDontClenaup(string scene)
    {
        _dontClenaup.Add(scene);
    }

    public static void SetDontCache(string scene)
    {
        _dontCache.Add(scene);
    }

    public static bool IsDontCache(string scene)
    {
        return _dontCache.Contains(scene);
    }

    static bool IsSceneLoaded(string scene)
    {
        // A cached container with no children still counts as loaded.
        if (GetSceneRoots(scene) != null)
        {
            return true;
        }
        return false;
    }

    static GameObject[] GetSceneRoots(string scene)
    {
        Transform foundScene = GetCacheRoot().transform.FindChild(scene);
        if (foundScene != null)
        {
            GameObject[] roots = new GameObject[foundScene.transform.childCount];
            for (int i = 0; i < foundScene.transform.childCount; ++i)
            {
                roots[i] = foundScene.transform.GetChild(i).gameObject;
            }
            return roots;
        }
        return null;
    }

    public static void MoveScenesToCached()
    {
        GameObject scene = null;
        string sceneName = SceneManager.GetActiveScene().name;
        // If the active scene already has a cache entry, nothing is moved.
        if (GetCacheRoot().transform.Find(sceneName) != null)
        {
            return;
        }
        while (true)
        {
            // Reparenting removes the found Canvas from the scene root, so each Find returns the
            // next one and the loop ends when none remain. The container is created only if at
            // least one Canvas exists.
            var canvasObj = GameObject.Find("/Canvas");
            if (canvasObj == null)
            {
                break;
            }
            if (scene == null)
            {
                scene = new GameObject(sceneName);
                scene.transform.parent = GetCacheRoot().transform;
                scene.RequireComponent<RectTransform>();
            }
            canvasObj.transform.SetParent(scene.transform, true);
        }
    }

    static void ProcessLoadingScene(string sceneName)
    {
        MoveScenesToCached();

        var roots = GetSceneRoots(sceneName);
        if (roots != null)
        {
            foreach (var root in roots)
            {
                root.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Searches only direct children of cached roots whose name contains "Canvas", matching by
    /// exact name. An error is logged only when the scene is cached but the object is absent.
    /// </summary>
    public static GameObject FindCachedScene(string sceneName, string objName)
    {
        GameObject[] roots = GetSceneRoots(sceneName);
        if (roots != null)
        {
            foreach (var root in roots)
            {
                if (root.name.Contains("Canvas"))
                {
                    for (int i = 0; i < root.transform.childCount; ++i)
                    {
                        Transform child = root.transform.GetChild(i);
                        if (child.name == objName)
                        {
                            return child.gameObject;
                        }
                    }
                }
            }
            log.Error(string.Format("window {0} from scene {1} not found", objName, sceneName));
        }
        return null;
    }

    public static IEnumerator LoadSceneAsyncCoroutine(string sceneName)
    {
        if (!IsSceneLoaded(sceneName) && !_loadingScenes.ContainsKey(sceneName))
        {
            _loadingScenes.Add(sceneName, null);

            while (_isActivating)
            {
                yield return new WaitForEndOfFrame();
            }
            _isActivating = true;
            // The count here includes this scene, so AllowUnload is false while a load is in
            // flight.
            GameEngine.Instance().AllowUnload = _loadingScenes.Count == 0;

            Debug.Log("begin scene load: " + sceneName);

            AsyncOperation op = AssetLoader.LoadSceneAsync(sceneName, defaultMode);
            op.priority = 10000;
            _loadingScenes[sceneName] = op;

            yield return FinishLoading(sceneName);
        }
        else
        {
            // Callers that find the scene cached or already loading wait until its entry leaves
            // _loadingScenes. When it is cached and not loading, that happens at once.
            while (_loadingScenes.ContainsKey(sceneName))
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private static IEnumerator FinishLoading(string sceneName)
    {
        Debug.Log("start waiting for scene load: " + sceneName);

        // The stored operation must be non-null here. Progress is logged only when the whole
        // percentage rises.
        AsyncOperation op = _loadingScenes[sceneName];

        int lastProgress = 0;
        while (!op.isDone)
        {
            int progress = (int)(op.progress * 100.0f);
            if (progress > lastProgress)
            {
                Debug.Log("scene loading, progress: " + progress);
                lastProgress = progress;
            }
            yield return new WaitForEndOfFrame();
        }

        Debug.Log("scene loaded");
        // Canvases are cached and deactivated before the entry and flag are cleared, so waiting
        // callers see the cached scene when they resume.
        ProcessLoadingScene(sceneName);

        Debug.Log("scene processed");
        _loadingScenes.Remove(sceneName);
        _isActivating = false;
        GameEngine.Instance().AllowUnload = _loadingScenes.Count == 0;
    }
}

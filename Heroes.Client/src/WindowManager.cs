/*
 * Manages UI windows from creation to on-screen order. A window is built from a cached scene
 * object, or its scene is loaded by a coroutine first. Each window is wrapped in a copy of a
 * canvas template under the UI root and recorded as loaded. Windows report running, stopping and
 * destruction back here, which keeps a stack of running windows. Every late update that stack is
 * stably sorted by layer to set depth, raycast order and visibility. Music follows the
 * highest-layer running window that has a clip, falling back to DefaultMusic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Heroes.Common.Tools;
using log4net;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WindowManager : MonoBehaviour
{
    public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private const LoadSceneMode defaultMode = LoadSceneMode.Single;

    private GameObject _uiRoot;
    private GameObject _uGuiCanvasTemplate;
    private List<Window> _loadedWindows = new List<Window>();
    /// <summary>
    /// Running windows in the order they started; this is not layer order.
    /// </summary>
    private List<Window> _stack = new List<Window>();
    /// <summary>
    /// Load tickets: _loadingWnds hands out numbers and _loadedWnds counts finished loads, so async
    /// windows are created in request order.
    /// </summary>
    private int _loadingWnds;
    private int _loadedWnds;

    private float _zNear = 100f;
    private float _zFar = 500f;

    private AudioClip _defaultMusic;

    public AudioClip DefaultMusic
    {  
        get
        {
            return _defaultMusic;
        }
        set
        {
            _defaultMusic = value;
            // Setting the default clip replays music at once, in case no running window has its
            // own.
            UpdateMusic();
        }
    }

    /// <summary>
    /// Returns the live stack, not a copy.
    /// </summary>
    public List<Window> Windows
    {
        get
        {
            return _stack;
        }
    }

	public Window current
	{
		get
        {
            // Top of the stack is the most recently run window, or null when none is running.
            if (_stack.Count > 0)
            {
                return _stack[_stack.Count - 1];
            }
			return null;
		}
	}

    public void SetZRange(float zNear, float zFar)
    {
        _zNear = zNear;
        _zFar = zFar;
        // Re-sorts immediately so the new range applies without waiting for LateUpdate.
        Sort();
    }

    public void DestroyAll(List<Window> exception)
    {
        // Iterates a copy because entries are removed from _stack inside the loop. Windows listed
        // in exception, or whose Parent is listed, survive both passes.
        var wnds = _stack.ToArray();
        for (var i = 0; i < wnds.Length; i++)
        {
            if (exception.Contains(wnds[i]) || exception.Contains(wnds[i].Parent))
                continue;
            
            _stack.Remove(wnds[i]);
            _loadedWindows.Remove(wnds[i]);
            Utils.Destroy(wnds[i].WndRootObj);
        }

        for (var i = 0; i < _loadedWindows.Count; i++)
        {
            if (exception.Contains(_loadedWindows[i]) || exception.Contains(_loadedWindows[i].Parent))
                continue;
            
            Utils.Destroy(_loadedWindows[i].WndRootObj);
            _loadedWindows.RemoveAt(i);
            // Steps back after RemoveAt so the element shifted into slot i is not skipped.
            i--;
        }
        
        GameEngine.Instance().UnloadUnusedAssets();
        // Both load counters go back to zero.
        _loadingWnds = _loadedWnds = 0;
    }

    bool CreateFromCache<T>(WindowDesc wndDesc, Action<T> onLoaded) where T : Window
    {
        if (SceneLoadManager.IsDontCache(wndDesc.SceneName))
        {
            // Scenes marked don't-cache hand over their object itself (move) instead of a copy.
            return CreateFromCache(wndDesc.SceneName, wndDesc.ObjName, true, onLoaded);
        }
        return CreateFromCache(wndDesc.SceneName, wndDesc.ObjName, false, onLoaded);
    }
    
    bool CreateFromCache<T>(string sceneName, string objName, bool move, Action<T> onLoaded) where T : Window
    {
        var cached = SceneLoadManager.FindCachedScene(sceneName, objName);
        if (cached != null)
        {
            onLoaded(Create<T>(cached, _uiRoot.transform, move));
            return true;
        }
        return false;
    }
    
    IEnumerator CreateAsyncCoroutine<T>(WindowDesc wndDesc, Action<T> onLoaded) where T : Window
    {
        // Takes the next ticket. The third request, for example, gets 2 and waits until two
        // earlier loads have created their windows.
        int wndMarker = _loadingWnds++;
        Application.backgroundLoadingPriority = ThreadPriority.High;
        SceneLoadManager.ChangeLoadingScenesWaiting(wndDesc.SceneName, 1);
        yield return SceneLoadManager.LoadSceneAsyncCoroutine(wndDesc.SceneName);
        while (wndMarker != _loadedWnds)
        {
            // Wait loaded previous windows
            yield return new WaitForEndOfFrame();
        }
        _loadedWnds++;
        CreateFromCache(wndDesc, onLoaded);
        SceneLoadManager.ChangeLoadingScenesWaiting(wndDesc.SceneName, -1);
        // One frame passes before unlocking the screen taken by Create, and high loading priority
        // stays on until no ticketed load is pending.
        yield return new WaitForEndOfFrame();
        GameManager.Instance.UnlockScreen();
        if (_loadingWnds == _loadedWnds)
            Application.backgroundLoadingPriority = ThreadPriority.Low;
    }
    
    public void Create<T>(string path, Action<T> onLoaded) where T: Window
    {
        Create(new WindowDesc { Path = path, Async = false }, onLoaded);
    }

    public void Create<T>(WindowDesc wndDesc, Action<T> onLoaded) where T: Window
    {
        // The cache is tried with a copy first. Only on a miss is the screen locked and the scene
        // loaded, and the coroutine unlocks it.
        if (!CreateFromCache(wndDesc.SceneName, wndDesc.ObjName, false, onLoaded))
        {
            GameManager.Instance.LockScreen();
            GameManager.Instance.StartCoroutine(CreateAsyncCoroutine(wndDesc, onLoaded));
        }
    }

    public T Create<T>(GameObject prefab) where T : Window
    {
        return Create<T>(prefab, _uiRoot.transform, false);
    }

    /// <summary>
    /// With move false the prefab is instantiated and keeps its name. The window object is then
    /// parented under a new canvas, placed at local z -1 and sized to the viewport computed by the
    /// canvas camera's CameraSizeAdapter.
    /// </summary>
    public T Create<T>(GameObject prefab, Transform parent, bool move) where T : Window
    {
        GameObject obj;
        if (move)
        {
            obj = prefab;
        }
        else
        {
            obj = Instantiate(prefab);
            obj.name = prefab.name;
        }

        GameObject root = obj;
        var canvasObj = Instantiate(_uGuiCanvasTemplate);
        canvasObj.transform.SetParent(parent, false);
        canvasObj.transform.localPosition = new Vector3(0, 0, -1f);
        canvasObj.transform.localScale = Vector3.one;
        canvasObj.name = obj.name + "_canvas";
        var canvasRect = canvasObj.GetComponent<RectTransform>();
        var sizeAdapter = canvasObj.GetComponent<Canvas>().worldCamera.GetComponent<CameraSizeAdapter>();
        var vpSize = sizeAdapter.ComputeViewportSize();
        canvasRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, vpSize.x);
        canvasRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, vpSize.y);

        var preserveAnchors = obj.GetComponent<PreserveAnchors>();
        // Objects with PreserveAnchors keep their local layout. Others keep world placement, then
        // have local position reset to zero and scale to one.
        if (preserveAnchors != null)
        {
            obj.transform.SetParent(canvasObj.transform, false);
        }
        else
        {
            obj.transform.SetParent(canvasObj.transform, true);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
        }
        root = canvasObj;

        // Prefabs without a RectTransform are scaled up tenfold inside the canvas.
        if (prefab.GetComponent<RectTransform>() == null)
        {
            obj.transform.localScale *= 10f;
        }

        T result = obj.GetComponent<T>();
        if (result == null)
        {
            result = obj.AddComponent<T>();
        }
        // The root is the canvas, not the window object, so Sort and DestroyAll act on the canvas.
        // The window joins _stack only when OnWindowRun is called.
        result.WndRootObj = root;
        result.Init(this);

        _loadedWindows.Add(result);

        return result;
    }

    public void OnWindowStop(Window wnd)
    {
        _stack.Remove(wnd);
        UpdateMusic();
        Sort();
    }

    public void OnWindowRun(Window wnd)
    {
        // Running an already-running window leaves music untouched but still re-sorts.
        if (!_stack.Contains(wnd))
        {
            _stack.Add(wnd);
            UpdateMusic();
        }
        Sort();
    }

    public void OnWindowDestroy(Window wnd)
    {
        // Only forgets the loaded entry; the stack is left as is.
        _loadedWindows.Remove(wnd);
    }

    void UpdateMusic()
    {
        var list = GetSortedWindows();
        // Highest layer first, so the topmost window with a clip wins. Among equal layers the
        // later-run window wins. The default clip always uses a 0.5s fade.
        list.Reverse();
        foreach (var wnd in list)
        {
            if (wnd.Settings.Music != null)
            {
                GameEngine.SoundManager.PlayMusic(wnd.Settings.Music, wnd.Settings.MusicFadeDuration);
                return;
            }
        }
        if (DefaultMusic != null)
        {
            GameEngine.SoundManager.PlayMusic(DefaultMusic, 0.5f);
        }
    }

    private void Awake()
    {
        _uiRoot = GameObject.Find("GameManager/GuiCamera/UIRoot");
        _uGuiCanvasTemplate = GameObject.Find("GameManager/GuiCanvas");

        SceneLoadManager.MoveScenesToCached();
        SceneLoadManager.SetDontClenaup("SystemWindows");
        SceneLoadManager.SetDontCache("LoadingScreen");
        SceneLoadManager.SetDontCache("TransitionScreen");

        SceneLoadManager.SetDontCache("FullscreenTutorialWindow");
        SceneLoadManager.SetDontCache("BattleWindow");
        SceneLoadManager.SetDontCache("Shop");
        SceneLoadManager.SetDontCache("SaleWindow");
    }

	void Update()
    {
    }

    void LateUpdate()
    {
        // Sorting every frame picks up layer and fullscreen changes made by windows themselves.
        Sort();
    }

    public static int Compare(Window x, Window y)
    {
        return x.Layer.CompareTo(y.Layer);
    }

    public List<Window> GetSortedWindows()
    {
        var result = new List<Window>(_stack);
        // The stable sort keeps run order among windows with equal Layer.
        StableSort.Sort(result, Compare);
        return result;
    }

    void Sort()
    {
        var sortedWindows = GetSortedWindows();

        var order = 0;
        var n = 0;
        foreach (var wnd in sortedWindows)
        {
            // Depth runs from _zFar toward _zNear. With four windows it is 500, 400, 300, 200, so
            // _zNear itself is never reached.
            var z = Mathf.Lerp(_zFar, _zNear, order / (float)sortedWindows.Count);
            var position = wnd.WndRootObj.transform.position;
            position.z = z;
            wnd.WndRootObj.transform.position = position;
            wnd.WndRootObj.GetComponent<GraphicRaycaster>().SortOrder = order;
            // n ends as the index of the highest fullscreen window. With none, n stays 0 and every
            // window is active.
            if (wnd.Settings.Fullscreen) n = order;
            order++;
        }

        for (var i = 0; i < n; ++i)
        {
            // Windows below the top fullscreen window are hidden, and it and everything above are
            // shown.
            sortedWindows[i].WndRootObj.SetActive(false);
        }

        for (var i = n; i < sortedWindows.Count; ++i)
        {
            sortedWindows[i].WndRootObj.SetActive(true);
        }
    }
}

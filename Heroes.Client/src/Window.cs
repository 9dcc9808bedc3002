/*
 * Base window behaviour that drives a state machine from Idle to Appear, Working, Disappear and
 * back to Idle, notifying WindowManager on run, stop and destroy. Run and Stop start the Appear or
 * Disappear animation when an Animator plays it, and Update finishes the transition once it stops
 * playing; without one, the transition completes at once. Windows form a child tree that is
 * stopped together, plus a parent-link chain used by back and close buttons. Init must run first:
 * it sets the manager, builds the modal click catcher and wires the buttons.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Window : MonoBehaviour 
{
    WindowManager _wndManager;
    
    public WindowManager WndManager
    {
        get
        {
            return _wndManager;
        }
    }

    public bool IsDeleteOnStop
    {
        get;
        set;
    }

    bool _stopOnBackgroundClick;
    public bool IsStopOnBackgroungClick
    {
        get
        {
            return _stopOnBackgroundClick;
        }
        set
        {
            _stopOnBackgroundClick = value;
        }
    }

    GameObject _modalSupport;
    public bool IsModal
    {
        get
        {
            // Valid only after Init, which creates _modalSupport.
            return _modalSupport.gameObject.activeSelf;
        }
        set
        {
            _modalSupport.gameObject.SetActive(value);
        }
    }

    public bool IgnoreGoBack
    {
        get;
        set;
    }

    public int Layer
    {
        get;
        set;
    }

    public GameObject WndRootObj
    {
        get;
        set;
    }

    public Canvas WndCanvas
    {
        get
        {
            // WndRootObj must be assigned; the Canvas is looked up on every access.
            return WndRootObj.GetComponent<Canvas>();
        }
    }

    WindowSettings _settings;
    public WindowSettings Settings
    {
        get
        {
            return _settings;
        }
    }

    Window _parent;
    public Window Parent
    {
        get
        {
            return _parent;
        }
    }

    Window _parentLink;
    public Window ParentLink
    {
        get
        {
            return _parentLink;
        }
    }

    public delegate void StateChangedDelegate(WindowState oldState, WindowState newState);
    public event StateChangedDelegate StateChangedEvent;

    WindowState _state = WindowState.Idle;
    public WindowState State
    {
        get
        {
            return _state;
        }
        set
        {
            // OnStateChanged runs before subscribers, and both fire even when the new state equals
            // the old one.
            WindowState oldState = _state;
            _state = value;
            OnStateChanged(oldState, _state);
            if (StateChangedEvent != null)
            {
                StateChangedEvent(oldState, _state);
            }
        }
    }

    List<Window> _childWnds = new List<Window>();
    
    public void RegisterChild(Window wnd)
    {
        _childWnds.Add(wnd);
        wnd._parent = this;
    }

    /// <summary>
    /// A link is a child that also gets a _parentLink, used by Close, and a back button wired to
    /// its own GoBack.
    /// </summary>
    public void RegisterLink(Window wnd)
    {
        RegisterChild(wnd);
        wnd._parentLink = this;
        wnd.gameObject.SetVisibleRec("BackButton", true);
        wnd.gameObject.ApplyClickActionRec("BackButton", () =>
        {
            wnd.GoBack();
        });
    }

    public void RemoveLink()
    {
        _parentLink = null;
    }

    public virtual void GoBack()
    {
        if (IgnoreGoBack)
        {
            return;
        }
        _parentLink = null;
        Stop();
    }

    public void Close()
    {
        // Walks the _parentLink chain stopping each ancestor, then stops itself. Example: C linked
        // from B linked from A stops B, then A, then C.
        Window wnd = _parentLink;
        while (wnd != null)
        {
            Window oldWnd = wnd;
            wnd = wnd._parentLink;
            oldWnd.Stop();
        }
        Stop();
    }
    
    public event Action UpdateEvent;

    public virtual void Run()
    {
        // Running while in Appear or Working is ignored, but a window in Disappear can be run
        // again.
        if (_state == WindowState.Working || _state == WindowState.Appear)
        {
            return;
        }
        SetVisible(true);
        if (WndManager)
        {
            WndManager.OnWindowRun(this);
        }
        if (GetComponent<Animator>() != null)
        {
            Utils.PlayAnimation(gameObject, "Appear");
            // Appear is entered only if the animation actually started; otherwise the window goes
            // straight to Working.
            if (Utils.IsAnimationPlaying(gameObject, "Appear"))
            {
                State = WindowState.Appear;
                return;
            }
        }
        FinishRun();
    }

    private void FinishRun()
    {
        State = WindowState.Working;
    }

    public virtual void Stop()
    {
        if (_state == WindowState.Idle || _state == WindowState.Disappear)
        {
            return;
        }
        // Children are stopped from a copy of the list and then forgotten, so a later Stop doesn't
        // reach them again.
        foreach (Window wnd in new List<Window>(_childWnds))
        {
            if (wnd.IsAlive())
            {
                wnd.Stop();
            }
        }
        _childWnds.Clear();

        if (GetComponent<Animator>() != null)
        {
            Utils.PlayAnimation(gameObject, "Disappear");
            if (Utils.IsAnimationPlaying(gameObject, "Disappear"))
            {
                State = WindowState.Disappear;
                return;
            }
        }
        // Without a playing Disappear animation, the state passes through Disappear to Idle in
        // this call, so listeners see both changes.
        State = WindowState.Disappear;
        FinishStop();
    }

    public void FinishStop()
    {
        State = WindowState.Idle;
        SetVisible(false);
        if (WndManager)
        {
            WndManager.OnWindowStop(this);
        }
        // With IsDeleteOnStop set, the manager is told and the root object is destroyed once the
        // window has fully stopped.
        if (IsDeleteOnStop)
        {
            WndManager.OnWindowDestroy(this);
            Utils.Destroy(WndRootObj);
        }
    }

    public void Delete()
    {
        if (_state != WindowState.Idle)
        {
            Stop();
        }
        WndManager.OnWindowDestroy(this);
        Utils.Destroy(WndRootObj);
    }

    public void Init(WindowManager manager)
    {
        _wndManager = manager;
        _settings = gameObject.RequireComponent<WindowSettings>();

        // create modal support
        _modalSupport = new GameObject("__modalSupportObject");
        _modalSupport.layer = gameObject.layer;
        var collider = _modalSupport.AddComponent<BoxCollider>();
        // This 2000 x 2000 collider catches background clicks, which close the window only when
        // IsStopOnBackgroungClick is set.
        collider.size = new Vector3(2000, 2000, 0.1f);
        collider.center = Vector3.zero;

        // The _full buttons are renamed before the Close click action and BackButton visibility
        // are applied, so those calls reach them. The _compact variants are hidden.
        gameObject.Process("BackButton_full", (foundObj) =>
            {
                foundObj.name = "BackButton";
            });
        gameObject.Process("Close_full", (foundObj) =>
            {
                foundObj.name = "Close";
            });
        // handle better screen support
        gameObject.SetVisibleRec("BackButton_compact", false);
        gameObject.SetVisibleRec("Close_compact", false);
              
        gameObject.ApplyClickActionRec("Close", () =>
        {
            Close();
        });
        _modalSupport.AddComponent<Button>();
        _modalSupport.ApplyClickAction(() =>
        {
            if (IsStopOnBackgroungClick)
            {
                Close();
            }
        });
		_modalSupport.transform.parent = transform;
		_modalSupport.transform.localPosition = new Vector3(0, 0, 0.2f); // fix position so it not cancel other animations

        IsModal = false;

        gameObject.SetVisibleRec("Close", true);
        gameObject.SetVisibleRec("BackButton", false);

        // Objects visited here whose name contains "prefab", in any letter case, are deactivated.
        gameObject.Process((obj) =>
            {
                if (obj.name.ToLowerInvariant().Contains("prefab"))
                {
                    obj.SetActive(false);
                }
            });
        OnInitialize();

        // Windows start hidden; Run is what shows them.
        SetVisible(false);
    }

    protected virtual void OnInitialize()
    {
    }

    protected virtual void OnStateChanged(WindowState oldState, WindowState newState)
    {
    }

    protected virtual void OnUpdate()
    {
    }

    void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }

    protected void Awake()
    {
    }

    protected void Start()
    {
    }

    void Update()
    {
        // Polls the running transition each frame. Update runs only while the object is active,
        // which lasts until FinishStop hides it.
        if (State == WindowState.Disappear)
        {
            if (!Utils.IsAnimationPlaying(gameObject, "Disappear"))
            {
                FinishStop();
            }
        }
        else if (State == WindowState.Appear)
        {
            if (!Utils.IsAnimationPlaying(gameObject, "Appear"))
            {
                FinishRun();
            }
        }
        OnUpdate();
        if (UpdateEvent != null)
        {
            UpdateEvent();
        }
    }
}

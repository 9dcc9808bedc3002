/*
 * Shows one tutorial at a time and decides which clicks it lets through. ShowTutorial stores a
 * TutorDesc and loads its window asynchronously, then sets up text, arrows and an Idle handler.
 * Clicks arrive through OnClick, whose result says whether the click may pass, and through the
 * click action registered in Initialize. FinishTutorial stops the window; when the window reports
 * Idle, its handler calls FinishTutorial again with no window held, and that call clears the
 * tutorial and runs OnFinish. A set of flagged tutorial ids and quest states decide whether a
 * tutorial should be shown.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One tutorial step: the window scene to load, the object it points at, its message and arrow, how
/// clicks end it, and callbacks for when it is shown and when it is finished.
/// </summary>
public class TutorDesc
{
    public string Scene = "PopupWindows/TutorialWindow";
    public GameObject Obj;
    public string Message;
    public string Arrow;
    public float DistScale = 0.8f;
    /// <summary>
    /// OnClick consults this only for click types other than the two finish-on-any-click ones.
    /// Returning true finishes the tutorial and lets the click through.
    /// </summary>
    public System.Func<GameObject, bool> CanClickCallback;
    public TutorClickType ClickType;
    public System.Action OnFinish;
    public System.Action<Window> OnShowed;
}

public class TutorialManager
{
    /// <summary>
    /// The active tutorial, or null when there is none. ShowTutorial sets it before the window has
    /// loaded, and only FinishTutorial's no-window branch clears it.
    /// </summary>
    private TutorDesc _currentTutor = null;
    /// <summary>
    /// Set once the loaded window is configured and cleared when that window reaches Idle, so it is
    /// null while the window is still loading.
    /// </summary>
    private Window _tutorialWnd = null;
    private HashSet<TutorialId> _shouldShowTutorials = new HashSet<TutorialId>();

    /// <summary>
    /// While set, both click paths ignore the tutorial and OnClick lets every click through.
    /// </summary>
    public bool AppExitWorkaround { get; set; }

    public void Initialize(GameManager gameManager)
    {
        // The registered action finishes only tutorials of the two finish-on-any-click types.
        gameManager.gameObject.ApplyClickAction(() =>
        {
            if (AppExitWorkaround)
            {
                return;
            }

            if (_currentTutor != null)
            {
                if (_currentTutor.ClickType == TutorClickType.FinishOnAnyClick || _currentTutor.ClickType == TutorClickType.FinishOnAnyClickAndPassthroughToObj)
                {
                    FinishTutorial();
                }
            }
        });    
    }

    /// <summary>
    /// Returns whether the click may reach the clicked object. A tutorial without an Obj is not
    /// handled here, and the click passes.
    /// </summary>
    public bool OnClick(GameObject clicked)
    {
        if (AppExitWorkaround)
        {
            return true;
        }

        if (_currentTutor != null && _currentTutor.Obj != null)
        {
            bool passTroughToObj = false;

            if (_currentTutor.Obj != null)
            {
                if (_currentTutor.Obj == clicked)
                {
                    passTroughToObj = true;
                }
                else if(_tutorialWnd != null)
                {
                    // A click on anything other than the target plays the window's Move animation.
                    _tutorialWnd.gameObject.PlayAnimation("Move");
                }
            }

            // FinishOnAnyClick swallows the click even when it hit Obj.
            if (_currentTutor.ClickType == TutorClickType.FinishOnAnyClick)
            {
                FinishTutorial();
                return false;
            }

            // The passthrough variant also finishes on any click, but lets the click through only
            // when it hit Obj.
            if (_currentTutor.ClickType == TutorClickType.FinishOnAnyClickAndPassthroughToObj)
            {
                FinishTutorial();
                return passTroughToObj;
            }

            // Otherwise a callback, if present, alone decides the outcome; without one, only a
            // click on Obj finishes the tutorial. Any other click is blocked and the tutorial
            // stays.
            if (_currentTutor.CanClickCallback != null)
            {
                if (_currentTutor.CanClickCallback(clicked))
                {
                    FinishTutorial();
                    return true;
                }
            }
            else
            {
                if (passTroughToObj)
                {
                    FinishTutorial();
                    return true;
                }
            }
            return false;
        }

        return true;
    }

    public bool IsTutorialVisible
    {
        get { return _currentTutor != null; }
    }

    /// <summary>
    /// Always true, so every IsTutorialEnabled guard in this class passes.
    /// </summary>
    public bool IsTutorialEnabled
    {
        get { return true; }
    }

    public bool ShouldShowTutorial(TutorialId tutorial)
    {
        if (!IsTutorialEnabled)
        {
            return false;
        }
        return _shouldShowTutorials.Contains(tutorial);
    }

    public bool ShouldShowQuestTutorial(string questTutorial)
    {
        if (!IsTutorialEnabled)
        {
            return false;
        }
        var quest = Balance.QuestBalance.GetData(questTutorial);
        return ShouldShowQuestTutorial(quest);
    }

    public bool ShouldShowQuestTutorial(Quest questTutorial)
    {
        if (!IsTutorialEnabled)
        {
            return false;
        }

        // A quest tutorial is due exactly while its quest is in the IsPerformed state for the
        // network connection's execution context; a null quest gives false.
        if (questTutorial != null && questTutorial.GetState(GameManager.NetworkConnection.QuestExecutionContext) == QuestState.IsPerformed)
        {
            return true;
        }

        return false;
    }

    public bool IsClickable(GameObject obj)
    {
        if (!obj)
            return false;

        List<RaycastResult> results = new List<RaycastResult>();
        PointerEventData handler = new PointerEventData(null);
        // Projects the object's world position to the screen through its parent Canvas camera,
        // then raycasts every event-system raycaster at that point.
        handler.position = RectTransformUtility.WorldToScreenPoint(obj.GetComponentInParentEx<Canvas>().worldCamera, obj.transform.position);

        EventSystem.current.RaycastAll(handler, results);
        // Find returns a default RaycastResult when obj was not hit, and that result's isValid is
        // false.
        return results.Find(x => x.gameObject == obj.gameObject).isValid;
    }

    public void SetShouldShowTutorial(TutorialId tutorial, bool should)
    {
        if (should)
        {
            _shouldShowTutorials.Add(tutorial);
        }
        else
        {
            _shouldShowTutorials.Remove(tutorial);
        }
    }

    public void SetQuestTutorialShowed(string questTutorial)
    {
        var quest = Balance.QuestBalance.GetData(questTutorial);

        // Closes the quest only while it is IsPerformed; any other state, or a null lookup, leaves
        // it untouched.
        if (quest != null && quest.GetState(GameManager.NetworkConnection.QuestExecutionContext) == QuestState.IsPerformed)
        {
            quest.Close(GameManager.NetworkConnection.QuestExecutionContext);
        }
    }

    public void ShowTutorial(string message, Action onFinish)
    {
        if (!IsTutorialEnabled)
        {
            return;
        }

        if (_currentTutor == null)
        {
            // Wraps the message in a tutorial that any click finishes. The call is ignored while
            // another tutorial is active.
            ShowTutorial(new TutorDesc() {Message = message, ClickType = TutorClickType.FinishOnAnyClick, OnFinish = onFinish});
        }
    }

    public void ShowTutorial(TutorDesc tutorDesc)
    {
        if (!IsTutorialEnabled)
        {
            return;
        }

        // A call made while another tutorial is active is dropped, not queued.
        if (_currentTutor == null)
        {
            // Stored before the asynchronous window load, so clicks and FinishTutorial already
            // treat the tutorial as active.
            _currentTutor = tutorDesc;

            GameManager.WindowManager.Create<Window>(tutorDesc.Scene, (wnd) =>
            {
                if (_currentTutor != tutorDesc)
                {
                    // The tutorial ended while its window was loading.
                    wnd.IsDeleteOnStop = true;
                    wnd.Run();
                    wnd.Stop();
                    return;
                }

                wnd.Layer = WindowLayers.TutorialManager;
                
                // An any-click tutorial gets a modal window that a background click stops.
                if(tutorDesc.ClickType == TutorClickType.FinishOnAnyClick)
                {
                    wnd.IsModal = true;
                    wnd.IsStopOnBackgroungClick = true;
                }
                 
                // Clearing _tutorialWnd first makes the FinishTutorial call take its no-window
                // branch, which clears the tutorial and runs OnFinish.
                wnd.StateChangedEvent += (oldState, newState) =>
                {
                    if (newState == WindowState.Idle)
                    {
                        _tutorialWnd = null;
                        FinishTutorial();
                    }
                };
                wnd.IsDeleteOnStop = true;
                wnd.Run();
                
                // When the message is not valid localization text, the whole Form is hidden rather
                // than shown empty.
                if (GameEngine.Localization.IsTextValid(tutorDesc.Message))
                {
                    wnd.gameObject.SetText("Text", tutorDesc.Message);
                }
                else
                {
                    wnd.gameObject.SetVisible("Form", false);
                }

                wnd.gameObject.SetVisible("Arrows", false);

                // Reads tutorDesc here, the tutorial this window belongs to.
                if (tutorDesc.Obj != null )
                {
                    wnd.gameObject.SetVisible("Arrows", true);
                    ToolTipWindow.AutoPlace(wnd, tutorDesc.Obj.transform, tutorDesc.Arrow, string.Empty, tutorDesc.DistScale);
                }

                // Assigned last; until this point FinishTutorial cannot stop this window and ends
                // the tutorial directly instead.
                _tutorialWnd = wnd;
                if (tutorDesc.OnShowed != null)
                {
                    tutorDesc.OnShowed(_tutorialWnd);
                }
            });
        }
    }

    public void FinishTutorial()
    {
        if (!IsTutorialEnabled)
        {
            return;
        }
        
        // With a window present, the tutorial ends only after the window reports Idle to the
        // handler set in ShowTutorial, which calls this method again.
        if (_tutorialWnd != null)
        {
            _tutorialWnd.Stop();
        }
        else
        {
            Action action = _currentTutor.OnFinish;
            // Cleared before OnFinish runs, so the callback can start another tutorial.
            _currentTutor = null;
            if (action != null)
            {
                action();
            }
        }
    }
}

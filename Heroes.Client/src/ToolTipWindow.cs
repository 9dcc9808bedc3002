/*
 * Shows a popup text tip next to a target transform. Show creates the window, attaches it to an
 * optional parent, sets its text and hands it to AutoPlace. OnUpdate stops the tip as soon as
 * input is no longer inside it. AutoPlace tries each child under "Arrows", moves the window so
 * that arrow points at the target, and keeps the position whose window centre lies closest to the
 * canvas centre, showing only that arrow. FindRect supplies the target's rectangle from a
 * RectTransform, a BoxCollider, or the first child that yields one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ToolTipWindow : Window
{
    /// <summary>
    /// One candidate placement: the arrow used, the distance from window centre to canvas centre,
    /// and the window position that arrow produced.
    /// </summary>
    private struct Pair
    {
        public UnityEngine.GameObject arrow;
        public float dist;
        public UnityEngine.Vector3 finalPos;
    }

    public static void Show(Window parentWnd, Transform target, string text, string preferredPos = "")
    {
        GameManager.WindowManager.Create<ToolTipWindow>("PopupWindows/ToolTipWindow", (ToolTipWindow wnd)=>{
            if (parentWnd != null) {
                parentWnd.RegisterChild(wnd);
            }
            wnd.IsDeleteOnStop = true;
            wnd.Run();
            Utils.SetText(wnd.gameObject, "Text", text);

            // Forces layout so the text's final size is known before the window is measured.
            Canvas.ForceUpdateCanvases();
            AutoPlace(wnd, target, null, preferredPos);
        });
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (this.State == WindowState.Work)  {
            IInputModule inputModule = EventSystem.current.currentInputModule as IInputModule;
            InputModuleHelper inputHelper = new InputModuleHelper(inputModule);
            if (!inputHelper.IsInputInside(gameObject)) {
                Stop();
            }
        }
    }

    public override void Run()
    {
        base.Run();
    }

    static int Compare(Pair x, Pair y)
    {
        return x.dist.CompareTo(y.dist);
    }

    public static UnityEngine.Rect FindRect(UnityEngine.Transform target)
    {
        UnityEngine.Rect rect = new UnityEngine.Rect(target.position, UnityEngine.Vector2.zero);

        var rt = target.GetComponent<RectTransform>();
        if (rt != null) {
            rect = rt.rect;
            // rt.rect is relative to the pivot, so the world position is added to its centre;
            // scale and rotation are not applied.
            rect.center += (Vector2)rt.position;
            return rect;
        }

        var bc = target.GetComponent<BoxCollider>();
        if (bc != null) {
            // Uses the collider's world bounds, keeping only x and y.
            rect = new UnityEngine.Rect(bc.bounds.min, bc.bounds.size);
            return rect;
        }

        // Searches children depth-first and returns the first non-zero rect, or Rect.zero when
        // none is found.
        for(int i=0;i<target.childCount;++i)
        {
            var childRect = FindRect(target.GetChild(i));
            if(childRect!=UnityEngine.Rect.zero){
                return childRect;
            }
        }
        return UnityEngine.Rect.zero;
    }

    public static void AutoPlace(Window wnd, UnityEngine.Transform target, string arrowPos, string preferredPos, float distScale = 1.0f)
    {
        // If Appear is mid-play, it is jumped to its end so measurements use the final layout, and
        // it is replayed afterwards.
        bool shouldBeVisibleAfterAutoplace = false;
        if (Utils.IsAnimationPlaying(wnd.gameObject, "Appear")) {
            shouldBeVisibleAfterAutoplace = true;
            Utils.SetAnimationTimeToEnd(wnd.gameObject, "Appear");
        }

        Canvas.ForceUpdateCanvases();

        var rect = FindRect(target);
        UnityEngine.Debug.Log("position: " + rect.ToString());

        // With no arrow children, the window stays where it is.
        var arrows = wnd.transform.ForceFindRec("Arrows");
        if (arrows.GetChildCount() == 0) {
            return;
        }

        var pairs = new List<Pair>();
        for (int i = 0; i < arrows.childCount; ++i) {
            var arrow = arrows.GetChild(i).gameObject;
            // A non-empty arrowPos restricts candidates to the arrow with exactly that name.
            if (!string.IsNullOrEmpty(arrowPos) && arrow.name != arrowPos) {
                continue;
            }

            var to = rect.center;
            if (string.IsNullOrEmpty(preferredPos)) {
                preferredPos = "TBLR";
            }
            if (preferredPos != "C") {
                // Arrows named with B aim at the target's top edge and T at its bottom; L aims at
                // the right edge and R at the left, each only if preferredPos contains the same
                // letter. A distScale of 1 puts the point on the edge and 0 at the centre.
                // Example: yMin 0, height 100 and distScale 0.5 give to.y = 100 - 25 = 75 for a B
                // arrow.
                if (arrow.name.Contains("B") && preferredPos.Contains("B")) {
                    to.y = rect.yMax - rect.size.y * 0.5f * (1 - distScale);
                } else if (arrow.name.Contains("T") && preferredPos.Contains("T")) {
                    to.y = rect.yMin + rect.size.y * 0.5f * (1 - distScale);
                }

                if (arrow.name.Contains("L") && preferredPos.Contains("L")) {
                    to.x = rect.xMax - rect.size.x * 0.5f * (1 - distScale);
                } else if (arrow.name.Contains("R") && preferredPos.Contains("R")) {
                    to.x = rect.xMin + rect.size.x * 0.5f * (1 - distScale);
                }
            }

            // Shifts the window by the arrow's offset from the window origin, so the arrow itself
            // lands on the target point.
            var posOffset = (Vector2)wnd.transform.position - (Vector2)arrow.transform.position;

            var posFrom = to + posOffset;

            wnd.transform.position = new Vector3(posFrom.x, posFrom.y, wnd.transform.position.z);
            Canvas.ForceUpdateCanvases();

            //distance between center
            var centerChartRt = wnd.WndCanvas.GetComponent<RectTransform>();
            // Canvas and window centres in world space; the candidate leaving the window nearest
            // the canvas centre is chosen.
            var centerChart = centerChartRt.rect.center + new Vector2(centerChartRt.position.x, centerChartRt.position.y);

            var centerWndRt = wnd.GetComponent<RectTransform>();
            var centerWnd = centerWndRt.rect.center + new Vector2(centerWndRt.position.x, centerWndRt.position.y);

            var distance = (centerWnd - centerChart).magnitude;

            pairs.Add(new Pair {
                arrow = arrow,
                dist = distance,
                finalPos = wnd.transform.position
            });
        }

        // Sorts by ascending distance, so the first pair is the closest.
        pairs.Sort(Compare);
        wnd.transform.position = pairs[0].finalPos;

        Canvas.ForceUpdateCanvases();

        // Only the chosen arrow stays visible.
        for (var i = 0; i < arrows.childCount; ++i) {
            var child = arrows.GetChild(i);
            Utils.SetVisible(child.gameObject, child.gameObject == pairs[0].arrow);
        }

        if (shouldBeVisibleAfterAutoplace) {
            Utils.PlayAnimation(wnd.gameObject, "Appear");
        }
    }
}

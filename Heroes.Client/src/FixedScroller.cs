/*
 * Pages a horizontal content strip inside a scroll area by one full viewport width per click of
 * the left or right button. Each frame it enables only the buttons that still have content to
 * reveal. Init must run first: it finds the viewport and the content, resets the content to its
 * anchored origin and wires the buttons.
 */
using UnityEngine;

internal class FixedScroller : MonoBehaviour
{
    private RectTransform _scrollRectTr;
    private RectTransform _contentTr;

    public FixedScroller()
    {}

    public void Init()
    {
        var scrollRect = transform.FindRec("ScrollRect");
        // If either child is missing, the fields stay null and Update does nothing.
        if (!scrollRect)
            return;
        var content = scrollRect.transform.FindRec("Queue");
        if (!content)
            return;
        
        _scrollRectTr = scrollRect.GetComponent<RectTransform>();
        _contentTr = content.GetComponent<RectTransform>();
        _contentTr.anchoredPosition = Vector2.zero;

        Utils.ApplyClickAction(gameObject, "LeftButton", () => ScrollTo(-1));
        Utils.ApplyClickAction(gameObject, "RightButton", () => ScrollTo(1));
    }

    private void ScrollTo(int dir)
    {
        var rect = RectTransformUtility.CalculateRelativeRectTransformBounds(_scrollRectTr.parent, _contentTr);
        if (dir > 0)
        {
            // TransformVector turns the viewport's local width into world units to match position;
            // Right moves the content left by one page.
            _contentTr.position -= _scrollRectTr.TransformVector(new Vector3(_scrollRectTr.rect.size.x, 0, 0));
        }
        else if (dir < 0)
        {
            _contentTr.position += _scrollRectTr.TransformVector(new Vector3(_scrollRectTr.rect.size.x, 0, 0));
        }
    }

    private void Update()
    {
        if (_contentTr)
        {
            // Left stays usable while the content's left edge lies left of the origin, and Right
            // while its right edge extends past the viewport width.
            Utils.SetInteractable(gameObject, "LeftButton", _contentTr.offsetMin.x < 0);
            Utils.SetInteractable(gameObject, "RightButton", _contentTr.offsetMax.x > _scrollRectTr.rect.size.x);
        }
    }
}

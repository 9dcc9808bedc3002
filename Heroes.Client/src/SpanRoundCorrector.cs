/*
 * Adjusts the BackPanel margins and a RectMask2D depending on whether this object is its parent's
 * last child. Changes are applied only when that status changes.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SpanRoundCorrector : MonoBehaviour 
{
    enum CorrectionMode
    {
        Unknown,
        None,
        Bottom,
    }

    CorrectionMode _mode;

	void Start () 
    {
	}

    void OnEnable()
    {
        // Resetting to Unknown makes the next LateUpdate reapply the layout after every enable.
        _mode = CorrectionMode.Unknown;
    }

	void LateUpdate () 
    {
        CorrectionMode mode;
        if (transform.GetSiblingIndex() == transform.parent.childCount - 1)
        {
            mode = CorrectionMode.Bottom;
        }
        else
        {
            mode = CorrectionMode.None;
        }

        if (_mode != mode)
        {
            // The mode is recorded before BackPanel is looked up. A missing panel is therefore not
            // retried until the mode changes or the component is re-enabled.
            _mode = mode;
            var backPanel = transform.FindRec("BackPanel");
            if (backPanel == null)
            {
                return;
            }
            RectTransform rect = backPanel.GetComponent<RectTransform>();
            if (mode == CorrectionMode.Bottom)
            {
                gameObject.RequireComponent<RectMask2D>();
                rect.offsetMax = new Vector2(0, 10);
                rect.offsetMin = new Vector2(0, 0);
            }
            else
            {
                Utils.Destroy(gameObject.GetComponent<RectMask2D>());
                rect.offsetMax = new Vector2(10, 0);
                rect.offsetMin = new Vector2(-10, 0);
            }
        }
	}
}

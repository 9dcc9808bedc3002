/*
 * Pushes one colour onto the object and its children, in edit mode as well, only when the colour
 * changes. SpriteRenderers and CanvasRenderers get the full colour, and a CanvasGroup gets only
 * the alpha.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorAnimator : MonoBehaviour
{
    /// <summary>
    /// Null until the first LateUpdate, so the colour is always applied once.
    /// </summary>
    Color? _prevColor;

    [SerializeField] Color _color;

    public Color Color
    {
        get
        {
            return _color;
        }
        set
        {
            _color = value;
        }
    }

    void LateUpdate()
    {
        if (_prevColor == null || _prevColor.Value != _color)
        {
            _prevColor = _color;
            UpdateColor(transform);
        }
    }

    void UpdateColor(Transform tr)
    {
        var spriteRenderer = tr.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = _color;
        }

        var canvasGroup = tr.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            // A CanvasGroup's alpha already covers its whole subtree, so the object's
            // CanvasRenderer and its children are skipped.
            canvasGroup.alpha = _color.a;
            return;
        }

        var canvasRenderer = tr.GetComponent<CanvasRenderer>();
        if (canvasRenderer != null)
        {
            canvasRenderer.SetColor(_color);
        }

        // Children are visited depth-first, and each child is checked for the same components.
        for (int i = 0; i < tr.childCount; i++)
        {
            UpdateColor(tr.GetChild(i));
        }
    }
}

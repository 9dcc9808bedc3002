/*
 * Reads this object's CanvasRenderer colour each frame and, when it changes, copies it to the
 * CanvasRenderer and SpriteRenderer of this object and every descendant. This object must have a
 * CanvasRenderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorRecursive : MonoBehaviour
{
    Color? _prevColor;

    void OnEnable()
    {
        // Resetting the cached colour forces the colour to be pushed again after the object is
        // re-enabled.
        _prevColor = null;
    }
    void LateUpdate()
    {
        if (_prevColor == null || _prevColor.Value != GetComponent<CanvasRenderer>().GetColor())
        {
            _prevColor = GetComponent<CanvasRenderer>().GetColor();
            UpdateColor(transform);
        }
    }

    void UpdateColor(Transform tr)
    {
        var spriteRenderer = tr.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            // Sprites take the colour from this object's CanvasRenderer.
            spriteRenderer.color = GetComponent<CanvasRenderer>().GetColor();
        }

        var canvasRenderer = tr.GetComponent<CanvasRenderer>();
        if (canvasRenderer != null)
        {
            // This includes the object's own renderer, which just gets its own colour again.
            canvasRenderer.SetColor(GetComponent<CanvasRenderer>().GetColor());
        }

        for (int i = 0; i < tr.childCount; i++)
        {
            UpdateColor(tr.GetChild(i));
        }
    }

}

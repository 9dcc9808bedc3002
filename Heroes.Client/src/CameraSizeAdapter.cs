/*
 * Sizes an orthographic camera and the FrameCanvas rect once at start so a fixed design resolution
 * fits screens of different aspect.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class CameraSizeAdapter : MonoBehaviour
{
    public Camera Camera;
    public int TargetWidth;
    public int TargetHeight;
    public float MinAspect = 16.0f / 10.0f;
    public float MaxAspect = 16.0f / 9.0f;

    public Vector2 ComputeViewportSize()
    {
        var height = TargetHeight;
        // Aspect is clamped to MinAspect..MaxAspect; e.g. TargetHeight 1000 on a 2:1 screen gives
        // width 1000 × 16/9 ≈ 1778.
        var width = height * Mathf.Min(MaxAspect, Mathf.Max(MinAspect, Screen.width / (float)Screen.height));
        return new Vector2(width, height);
    }

    void Start ()
	{
	    float orthographicSize;

        var cameraAspect = Screen.width / (float)Screen.height;
	    // Narrower screens keep TargetWidth visible: TargetWidth 1600 at aspect 1.5 shows about
	    // 1067 units high, halved because orthographicSize is half the view height.
	    if (cameraAspect >= MinAspect)
	        orthographicSize = TargetHeight;
	    else
	        orthographicSize = TargetWidth / cameraAspect;

        Camera.orthographicSize = orthographicSize * 0.5f;

        var rectTransform = Utils.FindComponent<RectTransform>(gameObject, "FrameCanvas");

        var viewport = ComputeViewportSize();
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, viewport.x);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, viewport.y);
    }

	void Update ()
	{
	}
}

/*
 * Sets this RectTransform's anchors from pixel margins, measured against a reference size that
 * keeps the Image sprite's aspect ratio, in edit mode as well.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class RelativeAnchors : MonoBehaviour
{
	public int Left;
	public int Right;
	public int Top;
	public int Bottom;
	public int ReferenceHeight;
	public Image Image;

	private void Start ()
	{
	}

	public void LateUpdate ()
	{
		if (Image == null || Image.sprite == null)
		{
			return;
		}

		float refHeight = ReferenceHeight;
		// ReferenceHeight 100 with a 200x100 sprite gives refWidth 200, so Left 20 yields
		// anchorMin.x 0.1.
		float refWidth = ReferenceHeight * Image.sprite.rect.width / Image.sprite.rect.height;
		RectTransform rectTransform = GetComponent<RectTransform>();

		rectTransform.anchorMin = new Vector2(Left/refWidth, Bottom/refHeight);
		rectTransform.anchorMax = new Vector2(1.0f - Right/refWidth, 1.0f - Top/refHeight);
    }
}

/*
 * Every LateUpdate, sets this object's LayoutElement so it keeps the aspect ratio of Image's
 * sprite. A reference size on the fixed axis is found first. If Vertical, the width is fixed and
 * the height becomes width / aspect; otherwise the width becomes height × aspect. For example, a
 * 200×100 sprite (aspect 2) with a reference height of 50 gives a preferred width of 100.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform)), ExecuteInEditMode]
public class ImageAspectFitter : MonoBehaviour
{
	public Image Image;
    public bool Vertical;


	public void LateUpdate()
	{
		if (Image == null || Image.sprite == null)
		{
			return;
		}

		float imageAspect = Image.sprite.rect.width / Image.sprite.rect.height;

        float parentSize = 0f;
        // Walks upward starting at this transform itself. The search stops at the first positive
        // preferred size from a LayoutElement, or at the rect size of the first object with a
        // LayoutGroup.
        for (Transform parent = this.transform; parent != null; parent = parent.parent)
        {
            var layoutElem = parent.GetComponent<LayoutElement>();
            if (layoutElem != null)
            {
                float prefSize;
                if (Vertical)
                {
                    prefSize = layoutElem.preferredWidth;
                }
                else
                {
                    prefSize = layoutElem.preferredHeight;
                }

                if (prefSize > 0f)
                {
                    parentSize = prefSize;
                    break;
                }
            }

            if (parent.GetComponent<LayoutGroup>() != null)
            {
                if (Vertical)
                {
                    parentSize = parent.GetComponent<RectTransform>().rect.width;
                }
                else
                {
                    parentSize = parent.GetComponent<RectTransform>().rect.height;
                }

                break;
            }
        }

        // If no reference size is found, the layout element is left unchanged. Setting -1 leaves
        // the other axis to the layout.
        if (parentSize != 0f)
        {
            var targetLayoutElem = this.gameObject.RequireComponent<LayoutElement>();

            if (Vertical)
            {
                targetLayoutElem.preferredWidth = -1;
                targetLayoutElem.preferredHeight = parentSize/imageAspect;
            }
            else
            {
                targetLayoutElem.preferredWidth = parentSize*imageAspect;
                targetLayoutElem.preferredHeight = -1;
            }
        }
	}
}

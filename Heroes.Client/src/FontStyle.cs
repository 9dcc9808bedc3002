/*
 * Copies text settings from SourceStyle onto this object's Text once at Awake, including in edit
 * mode. The font is always copied, while color, size and style are each copied only when their
 * flag is set.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class FontStyle : MonoBehaviour
{
    public Text SourceStyle;

    public bool ApplySize = true;
    public bool ApplyColor = true;
    public bool ApplyStyle = true;

	// Use this for initialization
	void Awake ()
    {
        Apply();
	}

    /// <summary>
    /// Does nothing unless both SourceStyle and a Text component on this object exist.
    /// </summary>
    void Apply()
    {
        if (SourceStyle != null)
        {
            var localText = gameObject.GetComponent<Text>();
            if (localText != null)
            {
                localText.font = SourceStyle.font;

                if (ApplyColor)
                {
                    localText.color = SourceStyle.color;
                }

                if (ApplySize)
                {
                    localText.fontSize = SourceStyle.fontSize;

                    // The best-fit settings travel with the size because, when best fit is on,
                    // they decide the size that is actually shown.
                    localText.resizeTextForBestFit = SourceStyle.resizeTextForBestFit;
                    localText.resizeTextMinSize = SourceStyle.resizeTextMinSize;
                    localText.resizeTextMaxSize = SourceStyle.resizeTextMaxSize;
                }

                if (ApplyStyle)
                {
                    localText.fontStyle = SourceStyle.fontStyle;
                }
            }
        }
    }
}

/*
 * Switches a button between its Default and Light looks. When Style changes, the object visited by
 * Process whose name matches the style is made visible and its siblings are hidden.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ButtonStyleSelector : MonoBehaviour
{
    public enum ButtonStyle
    {
        Default,
        Light
    }

    public ButtonStyle Style;
    private ButtonStyle? _appliedStyle = null;

    void Start()
    {
    }

	void LateUpdate () 
	{
        // _appliedStyle starts null, so the first LateUpdate always applies the style, in the
        // editor as well.
        if (!_appliedStyle.HasValue || _appliedStyle.Value != Style)
        {
            gameObject.Process(obj =>
            {
                if (obj.name == Style.ToString())
                {
                    obj.SetVisible(true).HideSiblings();
                }
            });
            _appliedStyle = Style;
        }
	}
}

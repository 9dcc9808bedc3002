/*
 * Shows the localized text for its stored id, in edit mode too, and refreshes on Start and
 * whenever TextId is assigned.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LocalizedText : MonoBehaviour
{
    [SerializeField]
    string _textId;

    public string TextId
    {
        get { return _textId; }
        set { _textId = value; UdpateTextField(); }
    }

    public void UdpateTextField()
    {
        var text = GameEngine.Localization.GetTextForce(_textId);
        gameObject.SetText(text, false);
    }

    void Start()
    {
        UdpateTextField();
    }
}

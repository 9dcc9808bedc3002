/*
 * Each LateUpdate, in the editor as well, copies Reference's text into this object's Text. It
 * first calls UdpateTextField on Reference's LocalizedText if there is one.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CopyText : MonoBehaviour
{
    public Text Reference;

    void LateUpdate()
    {
        Text text = GetComponent<Text>();
        if (text && Reference)
        {
            var locRef = Reference.GetComponent<LocalizedText>();
            if (locRef)
            {
                locRef.UdpateTextField();
            }

            text.text = Reference.text;
        }
    }
}

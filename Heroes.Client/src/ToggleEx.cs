/*
 * Keeps the Active and Inactive objects in step with the Toggle on this object. Awake subscribes
 * to value changes and syncs once immediately.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleEx : MonoBehaviour
{
    public GameObject Active;
    public GameObject Inactive;
    
    void Awake ()
    {
	    Toggle toggle = gameObject.GetComponent<Toggle>();
        if (toggle)
        {
            toggle.onValueChanged.AddListener((bool state) => 
            {
                // The passed state is ignored; UpdateView rereads isOn.
                UpdateView();
            });
        }
        UpdateView();
    }

    void UpdateView()
    {
        Toggle toggle = gameObject.GetComponent<Toggle>();
        if (toggle)
        {
            bool isOn = toggle.isOn;
            Active.SetVisible(isOn);
            Inactive.SetVisible(!isOn);
        }
    }
}

/*
 * Window that clones a named template child into ButtonsParent as an active button, optionally
 * with a click handler. It ignores go-back and uses the map-selection layer.
 */
using UnityEngine;

public class MapSelectionGamePanel : Window
{
    public GameObject AddButton(string buttonName, System.Action handler = null)
    {
        Transform panel = transform.FindRec(buttonName);
        // The template stays untouched; every call adds a new copy, and SetParent with false keeps
        // the copy's local layout.
        GameObject obj = Object.Instantiate(panel.gameObject);
        obj.SetActive(true);
        obj.transform.SetParent(transform.FindRec("ButtonsParent"), false);

        if (obj && handler != null)
        {
            Utils.ApplyClickAction(obj, handler);
        }

        return obj.gameObject;
    }

    public override void Run()
    {
        base.Run();
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        IgnoreGoBack = true;

        Layer = WindowLayers.MapSelectionGamePanel;
    }
}

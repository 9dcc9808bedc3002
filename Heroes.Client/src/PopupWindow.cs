/*
 * Non-modal popup that can be placed next to a target transform, with buttons added at runtime. It
 * closes on a pointer down, or when input lands outside it while it is Idle.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class PopupWindow : Window
{
	public PopupWindow()
	{
	}

	public static void Show(Transform target, string scene, string arrowPos, string preferedPos, Action<PopupWindow> onShowed)
	{
		GameManager.WindowManager.Create<PopupWindow>(scene, wnd => 
		{
			wnd.IsDeleteOnStop = true;
			wnd.Run();
			// The caller fills the popup first. The layout and canvases are then forced to update
			// so that AutoPlace can use the popup's final size.
			onShowed(wnd);
            wnd.BroadcastMessage("ForceUpdateLayout", SendMessageOptions.DontRequireReceiver);
            Canvas.ForceUpdateCanvases();
            if (target != null)
            {
                ToolTipWindow.AutoPlace(wnd, target, arrowPos, preferedPos);
            }
            else
            {
                // Without a target there is nothing to point at, so the arrows are hidden.
                Utils.SetVisible(wnd.gameObject, "Arrows", false);
            }

		});
	}

    public static void Show(Transform target, Action<PopupWindow> onShowed)
    {
        // Uses the default popup scene and passes empty arrow and preferred positions to
        // AutoPlace.
        Show(target, "PopupWindows/PopupWindow", string.Empty, string.Empty, onShowed);
    }

    public GameObject AddButton(string text, Action onClick)
    {
        GameObject btn = Utils.Instantiate(gameObject, "ButtonPrefab");
        Utils.ApplyClickAction(btn, () =>
        {
            onClick();
        });
        Utils.SetText(btn, "Text", text);

        return btn;
    }
    
    public GameObject AddButton(Heroes.Common.Game.ItemStorage items, Action onClick)
    {
        GameObject btn = Utils.Instantiate(gameObject, "ButtonWithPricePrefab");
        Utils.ApplyClickAction(btn, () =>
        {
            onClick();
        });
        // The price button uses an ItemSpendPanel to show the cost and to colour it by what the
        // player holds.
        btn.RequireComponent<ItemSpendPanel>().ToSpend = items;

        return btn;
    }

    protected override void OnInitialize()
	{
        base.OnInitialize();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

        if (State == WindowState.Idle)
        {
            var inputModule = EventSystem.current.currentInputModule as IInputModule;
	        var helper = new InputModuleHelper(inputModule);

            // Any input outside the popup's object closes it.
            if (!helper.IsInputInside(gameObject))
                Stop();
        }
	}

    public override void Run()
    {
        base.Run();

        // Selecting the popup in the event system gives it focus as soon as it runs.
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

	public void OnDeselect(BaseEventData eventData)
	{
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		Stop();
	}
}

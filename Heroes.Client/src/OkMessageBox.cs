/*
 * Message box with settable title, text and OK label. OnCloseEvent fires on every Stop and passes
 * true only if the box was closed through the OK button.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class OkMessageBox : Window
{
	public string Title
	{
		set { Utils.SetText(gameObject, "Title", value); }
	}

	public string Text
	{
		set { Utils.SetText(gameObject, "Message", value);}
	}
	
	public string OkButtonText
	{
		set { Utils.SetText(gameObject, "OkText", value); }
	}

	public event Action<bool> OnCloseEvent;
    private bool _result = false;

	public void OnOk()
	{
        _result = true;
		Stop();
	}

    protected override void OnInitialize()
	{
        base.OnInitialize();

        Utils.ApplyClickAction(gameObject, "Ok", OnOk);
	}

    public override void Stop()
	{
        // The window is stopped first, and the close event is raised after that.
        base.Stop();
        if(OnCloseEvent != null) {
            OnCloseEvent(_result);
        }
	}
}

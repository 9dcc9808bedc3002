/*
 * A yes/no prompt: the Yes and No buttons record the answer and stop the window, and stopping
 * raises OnCloseEvent with that answer.
 */
using UnityEngine;

public class YesNoMessageBox : Window
{
    public delegate void Callback(bool yes);
    public event Callback OnCloseEvent;

    /// <summary>
    /// Stays false unless Yes was pressed, so any other stop reports no.
    /// </summary>
    bool _result = false;

    public YesNoMessageBox()
    {
    }

    public string Text {
        set { Utils.SetText(gameObject, "Message", value); }
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        Utils.ApplyClickAction(gameObject, "Yes", delegate() {
            _result = true;
            Stop();
        });
        Utils.ApplyClickAction(gameObject, "No", delegate() {
            _result = false;
            Stop();
        });
    }

    /// <summary>
    /// The event fires after base.Stop on every stop, including stops not caused by the buttons.
    /// </summary>
    public override void Stop()
    {
        base.Stop();
        if (OnCloseEvent != null) {
            OnCloseEvent(_result);
        }
    }
}

/*
 * Modal prompt that asks for a line of text, with optional validation of the input field. The OK
 * button asks InputFieldValidationHelper to finalize the set validation and passes OnOk as its
 * callback. Close restores the initial text. Stop then reports the result: OnOkEvent or
 * OnCancelEvent, followed by OnCloseEvent in both cases.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class InputBox : Window
{
    public string Title
    {
        set
        {
            Utils.SetText(gameObject, "Title", value);
        }
    }

    public string Text
    {
        set
        {
            Utils.SetText(gameObject, "Message", value);
        }
    }

    public string InputText
    {
        get
        {
            return _inputField.text;
        }
        // Needs _inputField, which OnInitialize assigns; the value is also kept as the text that
        // Close restores.
        set
        {
            _initialInput = value;
            _inputField.text = value;
            _resultText = _initialInput;
        }
    }

    public string OkButtonText
    {
        set
        {
            Utils.SetText(gameObject, "OkText", value);
        }
    }

    /// <summary>
    /// Replaces any earlier validation; the field must already have been found by OnInitialize.
    /// </summary>
    public void SetupValidation(string inputFieldType)
    {
        _validation = GameUtils.SetupInputFieldValidation(GameManager.NetworkConnection, _inputField.gameObject, inputFieldType);
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        _helper = gameObject.RequireComponent<InputFieldValidationHelper>();
        Utils.ApplyClickAction(gameObject, "Ok", () =>
        {
            // An empty list is passed when SetupValidation was never called.
            List<InputFieldValidation> validation = new List<InputFieldValidation>();
            if (_validation != null)
            {
                validation.Add(_validation);
            }
            _helper.RequestFinalize(validation, OnOk);
        });
        Utils.ApplyClickActionRec(gameObject, "Close", () =>
        {
            _resultText = _initialInput;
            _result = false;
            Stop();
        });

        _inputField = Utils.FindComponent<InputField>(gameObject, "InputField");
        Title = string.Empty;
    }

    protected void OnOk()
    {
        _resultText = InputText;
        _result = true;
        Stop();
    }

    public override void Stop()
    {
        base.Stop();
        _helper.Cancel();
        // _result is false unless OnOk ran, so closing, or stopping from elsewhere, counts as a
        // cancel.
        if (_result)
        {
            if (OnOkEvent != null)
            {
                OnOkEvent(_resultText);
            }
        }
        else
        {
            if (OnCancelEvent != null)
            {
                OnCancelEvent(_resultText);
            }
        }
        // Fires after either outcome, with the same text.
        if (OnCloseEvent != null)
        {
            OnCloseEvent(_resultText);
        }
    }

    public event Action<string> OnOkEvent;

    public event Action<string> OnCancelEvent;

    public event Action<string> OnCloseEvent;

    private InputField _inputField;

    private string _initialInput;

    private InputFieldValidation _validation;

    private InputFieldValidationHelper _helper;

    private string _resultText;

    private bool _result;
}

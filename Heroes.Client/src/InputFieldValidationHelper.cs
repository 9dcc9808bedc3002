/*
 * Defers an action until the given validation fields have settled. After RequestFinalize, Update
 * checks every frame. It runs the action once, after no checked field is still in process and none
 * is invalid. If an invalid field is found, it drops the action and shows an error popup. An empty
 * list runs the action at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class InputFieldValidationHelper : MonoBehaviour
{
	List<InputFieldValidation> _fields;
	Action _onFinalize = null;


	public void RequestFinalize(List<InputFieldValidation> fields, Action onFinalize)
	{
		_fields = fields;
		_onFinalize = onFinalize;
	}

	public void Cancel()
	{
		_fields = null;
		_onFinalize = null;
	}

	void Update()
	{
		if (_onFinalize != null) {
			if (_fields.Count > 0) {
				bool hasInProcess = false;
				bool hasError = false;
				// The scan stops at the first field that is in process or invalid, so an
				// in-process field listed before an invalid one means waiting rather than failing.
				foreach (var field in _fields) {
					if (field.InProcess) {
						hasInProcess = true;
						break;
					} else if (!field.IsValid) {
						hasError = true;
						break;
					}
				}

				if (hasError) {
					_onFinalize = null;
					GameManager.PopupMessages.ShowMessage (PopupMessageType.Error, GameEngine.Localization.GetTextForce ("popup_message_text_not_valid"), 2f);
					return;
				} else if (hasInProcess) {
					return;
				}
			}

			_onFinalize ();
			_onFinalize = null;
		}
	}
}

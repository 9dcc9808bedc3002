/*
 * Checks an InputField's text on the server. After Initialize, each end-of-edit sends a
 * ValidateTextRequest with the text and content type. The reply sets IsValid and ErrorText and
 * shows either ErrorPanel or OkPanel. InProcess stays true while a reply is pending.
 */
using UnityEngine;
using System;
using Heroes.Common.Operations;
using Heroes.Client.NetworkClient;
using UnityEngine.UI;

public class InputFieldValidation : MonoBehaviour
{
	NetworkConnection _netConnection;
	InputField _inputField;
	string _defaultText = null;
	string _contentType;

	public string Text { 
		get { return _inputField.text; } 
		set { _inputField.text = value; 

			// Only the first assignment records the default text and validates at once; later
			// assignments only change the field.
			if (_defaultText == null) {
				_defaultText = value;
				UpdateIsValid ();
			}
		} 
	}

	public bool InProcess {get; private set;}
	public bool IsValid{get; private set;}
	public string ErrorText {get; private set;}	


	public void Initialize(NetworkConnection connection, string contentType)
	{
		_netConnection = connection;
		_inputField = GetComponent<InputField>();
		_contentType = contentType;

		_inputField.onEndEdit.AddListener((string str) => {
			UpdateIsValid ();
		});
	}

	private void UpdateIsValid()
	{
		InProcess = true;
		_netConnection.Protocol.SendBsonOperation(new ValidateTextRequest(){ Text = _inputField.text, Type = _contentType}, (response) => {
			// The reply can arrive after this component has been destroyed, so it is then ignored.
			if (!Utils.IsAlive(this))
				return;
			
			InProcess = false;



			try {
				response.Extract();
				SetInOkState();
			}
			catch (TempErrorException e) {
				SetInErrorState(e.ToLocalizedText(GameEngine.Localization));
			}
		});
	}


	void SetInErrorState(string errorText)
	{
		IsValid = false;
		Utils.SetVisible(gameObject, "ErrorPanel", true);
		Utils.SetVisible(gameObject, "OkPanel", false);
		ErrorText = errorText;
		Utils.SetText(gameObject, "ErrorText", ErrorText);
	}

	void SetInOkState()
	{
		IsValid = true;
		ErrorText = string.Empty;
		Utils.SetVisible(gameObject, "ErrorPanel", false);

		// When the text still equals the default, the ok mark stays hidden even though the text is
		// valid.
		if (_defaultText != null && _defaultText == Text) {
			Utils.SetVisible (gameObject, "OkPanel", false);
		} else {
			Utils.SetVisible (gameObject, "OkPanel", true);
		}
	}

	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}
}

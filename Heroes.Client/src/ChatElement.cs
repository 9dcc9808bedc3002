/*
 * Base chat row. Init wires the name, avatar and more buttons to open the sender's profile, then
 * calls OnChatMessage to fill the row. A zero user id marks a system notification: its text is
 * completed from its variables, and the name field shows a localized label.
 */
using Heroes;
using Heroes.Common;
using Heroes.Common.Operations;
using Heroes.Common.NetworkFramework;
using UnityEngine;

public class ChatElement : MonoBehaviour {
	string _text;
	ChatMessage _message;

	public ChatMessage Message {
		get {
			return _message;
		}
	}

	public Window ParentWnd {get; private set;}

	public virtual void Init(Window parentWnd, ChatMessage msg) {
		ParentWnd = parentWnd;

		// A zero user id is a system message, so its name and avatar are not clickable.
		gameObject.SetInteractable("PlayerName", msg.Data != null && msg.Data.UserId != 0);
		gameObject.SetInteractable("Avatar", msg.Data != null && msg.Data.UserId != 0);

		// These handlers read _message when clicked, so they follow the latest message passed to
		// OnChatMessage.
		gameObject.ApplyClickAction("PlayerName", () => {
			PlayerInfoWindow.Show(ParentWnd, _message.Data.UserId);
		});

		gameObject.ApplyClickAction("Avatar", () => {
			PlayerInfoWindow.Show(ParentWnd, _message.Data.UserId);
		});

		gameObject.ApplyClickAction("MoreButton", () => {
			PlayerInfoWindow.Show(ParentWnd, _message.Data.UserId);
		});

		OnChatMessage(msg);
	}

	public virtual void OnChatMessage(ChatMessage msg) {
		_message = msg;

		gameObject.RequireComponent<SocialUserInfoPanel>().Init(msg.Data.UserId);

		if(msg.Data.UserId != 0) {
			gameObject.SetVisible("MoreButton", true);
			GameUtils.SetPlayerInfo(GameManager.NetworkConnection, gameObject, msg.Data.UserId);
			gameObject.SetText("MessageText", msg.Data.Text);
			// The sender is the local player, so the Green marker is shown and its siblings are
			// hidden.
			if(msg.Data.UserId == GameManager.NetworkConnection.PublicProfile.Id) {
				gameObject.SetVisible("Green", true).HideSiblings();
			}
		} else {
			gameObject.SetVisible("MoreButton", false);
			// The completed text arrives through a callback, and MessageText is set only when that
			// callback runs.
			GameUtils.AutoCompleteText(GameManager.NetworkConnection, msg.Data.Text, msg.Data.Variables, (string txt) => {
				_text = txt;
				gameObject.SetText("MessageText", _text);
			});
			gameObject.SetText("PlayerName", GameEngine.Localization.GetTextForce("chat_system_notification"));
		}

		Utils.SetElapsedTime(GameManager.NetworkConnection, transform.ForceFindRec("Date").gameObject, msg.Data.CreatedAt);

		// When the message has no reward, the Reward slot is left unchanged.
		if(msg.Data.Reward != null) {
			gameObject.SetItemStorage("Reward", msg.Data.Reward);
		}
	}

	void Start () {
		
	}

	void Update () {
		
	}
}

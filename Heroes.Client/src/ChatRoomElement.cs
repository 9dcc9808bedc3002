/*
 * List entry for one chat room. It shows the other player, a preview of the last message and an
 * unread notifier. Clicking it opens the chat, and the delete button leaves the room. The preview
 * is refreshed each time the room raises a new message.
 */
using System;
using Heroes;
using Heroes.Common;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using UnityEngine;

public class ChatRoomElement : MonoBehaviour {
	Window _parentWnd;
	ChatRoom _room;

	public ChatRoom Room {
		get {
			return _room;
		}
	}
 
	void UpdateChatRoom(ChatRoom room) {
		// Assumes Messages has at least one entry; the last one is used as the preview.
		ChatMessage msg = room.Messages[room.Messages.Count - 1];

		Utils.SetElapsedTime(GameManager.NetworkConnection, transform.ForceFindRec("Date").gameObject, msg.Data.CreatedAt);

		// Newlines become spaces first, and the cut keeps at most 30 characters, so a 45-character
		// text becomes its first 30 characters plus "...".
		string text = msg.Data.Text.Replace("\n", " ").Substring(0, Mathf.Min(30, msg.Data.Text.Length));
		if(text.Length < msg.Data.Text.Length) {
			text += "...";
		}
		if(msg.Data.UserId == GameManager.NetworkConnection.PublicProfile.Id) {
			// The local player's own messages are wrapped in the my_message template through its
			// %message% placeholder.
			text = GameEngine.Localization.GetTextForce("my_message").Replace("%message%", text);
		}

		gameObject.SetText("MessageText", text);
	}

	public virtual void Init(Window parentWnd, ChatRoom room, Action onDelete) {
		_parentWnd = parentWnd;
		_room = room;

		UpdateChatRoom(room);

		long otherId = room.GetOtherPlayerId();

		GameUtils.SetPlayerInfo(GameManager.NetworkConnection, gameObject, otherId);
		gameObject.RequireComponent<SocialUserInfoPanel>().Init(otherId);

		gameObject.ApplyClickAction(() => {
			ChatWindow.Show(parentWnd, room.GetOtherPlayerId());
		});

		gameObject.ApplyClickAction("DeleteButton", () => {
			GameManager.NetworkConnection.ChatLogic.LeaveChatRoom(_room.RoomId);
			onDelete();
		});

		transform.ForceFindRec("Notifier").gameObject.RequireComponent<UnreadChatMessageNotifier>().Init(room);

		room.OnNewMessage += Room_OnNewMessage;
	}

	void Room_OnNewMessage (ChatMessage arg)
	{
		// The room event can fire after this object is destroyed, and in that case the refresh is
		// skipped.
		if(!this.IsAlive()) {
			return;
		}
		UpdateChatRoom(_room);
	}

	void Start () {
		
	}

	void Update () {
		
	}
}

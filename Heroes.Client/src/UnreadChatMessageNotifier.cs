using System;
using Heroes.Common.Operations;
using UnityEngine;

/// <summary>
/// The unread message badge: shown with its "Count" while there are unread messages, hidden
/// otherwise. It follows one chat room, or a count event of the chat (all private and clan rooms).
/// </summary>
public class UnreadChatMessageNotifier : MonoBehaviour
{
    private ChatRoom _room;

    public void Init(ChatRoom room)
    {
        _room = room;
        // Weak event: the room forgets this notifier once it is collected.
        room.OnNewMessage += Room_OnNewMessage;
        OnUnreadCountChanged(room.GetUnreadMessageCount());
    }

    /// <summary>
    /// subscribe is given the handler to hang on a count event; the event raises it with the
    /// current count as soon as it is hung on.
    /// </summary>
    public void InitByEvent(Action<WeakEvent<int>.EventDelegate> subscribe)
    {
        subscribe(OnUnreadCountChanged);
    }

    private void Room_OnNewMessage(ChatMessage message)
    {
        OnUnreadCountChanged(_room.GetUnreadMessageCount());
    }

    private void OnUnreadCountChanged(int count)
    {
        if (!this.IsAlive())
        {
            return;
        }
        Utils.SetText(gameObject, "Count", count.ToString());
        Utils.SetVisible(gameObject, count > 0);
    }
}

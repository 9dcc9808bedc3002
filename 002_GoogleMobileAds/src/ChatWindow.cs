using System.Collections.Generic;
using Heroes.Common.Operations;
using UnityEngine;

/// <summary>
/// The chat: the player's private rooms, newest message first ("RoomPrefab" entries under "Rooms"),
/// and the messages of the open room, oldest first ("MessagePrefab" entries under "Messages").
/// Messages that reach the open room are shown as they come.
/// </summary>
public class ChatWindow : Window
{
    private ChatRoom _room;

    /// <summary>
    /// Opens the chat with the private room of the player.
    /// </summary>
    public static void Show(Window parentWnd, long playerId)
    {
        GameManager.WindowManager.Create<ChatWindow>("Windows/ChatWindow", (wnd) =>
        {
            if (parentWnd != null)
            {
                parentWnd.RegisterLink(wnd);
            }
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();
            wnd.Init();
            wnd.OpenRoom(GameManager.NetworkConnection.ChatLogic.GetPrivateChatRoom(playerId));
        });
    }

    /// <summary>
    /// Lists the private rooms that hold messages; a deleted room leaves the list at once.
    /// </summary>
    public void Init()
    {
        var rooms = new List<ChatRoom>();
        foreach (ChatRoom room in GameManager.NetworkConnection.ChatLogic.Rooms.Values)
        {
            if (room.IsPrivate() && room.Messages.Count > 0)
            {
                rooms.Add(room);
            }
        }
        rooms.Sort((left, right) => LastMessageId(right).CompareTo(LastMessageId(left)));
        gameObject.InstantiateFromPrefab("Rooms", "RoomPrefab", rooms.Count, (i, obj) =>
        {
            obj.RequireComponent<ChatRoomElement>().Init(this, rooms[i], Init);
        });
    }

    public void OpenRoom(ChatRoom room)
    {
        _room = room;
        // Weak event: the handler needs no removal when the window goes.
        room.OnNewMessage += Room_OnNewMessage;
        ShowMessages();
    }

    private static long LastMessageId(ChatRoom room)
    {
        return room.Messages[room.Messages.Count - 1].Id;
    }

    private void Room_OnNewMessage(ChatMessage message)
    {
        if (!this.IsAlive())
        {
            return;
        }
        ShowMessages();
    }

    private void ShowMessages()
    {
        List<ChatMessage> messages = _room.Messages;
        gameObject.InstantiateFromPrefab("Messages", "MessagePrefab", messages.Count, (i, obj) =>
        {
            obj.RequireComponent<ChatElement>().Init(this, messages[i]);
        });
    }
}

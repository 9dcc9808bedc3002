using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Operations;
using UnityEngine;

/// <summary>
/// The chat: the global room and the clan room ("GlobalChatButton", "ClanChatButton"), the player's
/// private rooms, newest message first ("RoomPrefab" entries under "Rooms"), and the messages of
/// the open room, oldest first ("MessagePrefab" entries under "Messages"; a shared battle replay
/// shows as a BattleReplayChatElement). Messages that reach the open room are shown as they come.
/// </summary>
public class ChatWindow : Window
{
    /// <summary>
    /// The room BattleLogElement shares replays to as the global chat.
    /// </summary>
    private const string GlobalRoomId = "Global";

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
    /// Joins the global room, opened when no other room is, and the clan room of a clan member;
    /// lists the private rooms that hold messages; a deleted room leaves the list at once.
    /// </summary>
    public void Init()
    {
        ChatLogic chat = GameManager.NetworkConnection.ChatLogic;
        chat.JoinChatRoom(GlobalRoomId, room =>
        {
            if (_room == null && this.IsAlive())
            {
                OpenRoom(room);
            }
        });
        gameObject.ApplyClickAction("GlobalChatButton", () => chat.JoinChatRoom(GlobalRoomId, OpenRoom));
        long clanId = GameManager.NetworkConnection.ClanLogic.ClanData.Id;
        gameObject.SetInteractable("ClanChatButton", clanId != 0);
        if (clanId != 0)
        {
            string clanRoomId = Balance.CommonBalance.GetClanChatRoomId(clanId);
            chat.JoinChatRoom(clanRoomId, room => { });
            gameObject.ApplyClickAction("ClanChatButton", () => chat.JoinChatRoom(clanRoomId, OpenRoom));
        }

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
            ChatElement element = messages[i].Data.BattleReplayId != 0 ? obj.RequireComponent<BattleReplayChatElement>() : obj.RequireComponent<ChatElement>();
            element.Init(this, messages[i]);
        });
    }
}

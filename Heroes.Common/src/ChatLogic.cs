/*
 * Keeps the client's chat rooms keyed by room id, fed by ChatMessagesEvent through the
 * subscription made in the constructor. An event carrying users or messages creates or updates its
 * room; one carrying neither removes the room. Unread counts are recomputed after each update:
 * private rooms are summed, and the clan room is added for the total. Both counts are raised
 * through weak events, also whenever a listener subscribes. Joining sends a request, and on
 * response the callback receives whatever room is then stored, which is null if no messages event
 * has created it.
 */
using System;
using System.Collections.Generic;
using Heroes.Client.NetworkClient;
using Heroes.Common.Balance;
using Heroes.Common.Operations;

public class ChatLogic
{
    private NetworkConnection _netConnection;
    public NetworkConnection NetworkConnection { get { return _netConnection; } }

    private List<ISubscription> _subscriptions = new List<ISubscription>();

    private Dictionary<string, ChatRoom> _rooms = new Dictionary<string, ChatRoom>();
    public Dictionary<string, ChatRoom> Rooms { get { return _rooms; } }

    private WeakEvent<int> _unreadPrivateChatMessageCountChanged = new WeakEvent<int>();

    public event WeakEvent<int>.EventDelegate OnUnreadPrivateChatMessageCountChanged
    {
        add
        {
            _unreadPrivateChatMessageCountChanged.Add(value);
            // Raising on subscribe gives the new listener the current count immediately; every
            // existing listener also receives it again.
            UpdateUnreadMessageNotifiers();
        }
        remove
        {
            _unreadPrivateChatMessageCountChanged.Remove(value);
        }
    }

    private WeakEvent<int> _unreadTotalChatMessageCountChanged = new WeakEvent<int>();

    public event WeakEvent<int>.EventDelegate OnUnreadTotalChatMessageCountChanged
    {
        add
        {
            _unreadTotalChatMessageCountChanged.Add(value);
            UpdateUnreadMessageNotifiers();
        }
        remove
        {
            _unreadTotalChatMessageCountChanged.Remove(value);
        }
    }


    private WeakEvent<ChatRoom> _chatRoomUpdated = new WeakEvent<ChatRoom>();

    public event WeakEvent<ChatRoom>.EventDelegate OnChatRoomUpdated
    {
        add { _chatRoomUpdated.Add(value); }
        remove { _chatRoomUpdated.Remove(value); }
    }

    public ChatRoom GetRoom(string roomId)
    {
        ChatRoom chat = null;
        // A missing id leaves chat null, so callers get null rather than an exception.
        _rooms.TryGetValue(roomId, out chat);
        return chat;
    }

    public void JoinChatRoom(string roomId, Action<ChatRoom> onJoined)
    {
        ChatRoom chatRoom = GetRoom(roomId);
        // A room already held completes synchronously, with no request sent.
        if (chatRoom != null)
        {
            onJoined(chatRoom);
            return;
        }

        _netConnection.Protocol.SendBsonOperation(new JoinChatRoomRequest {RoomId = roomId},
            (response) =>
            {
                response.Extract();
                var room = GetRoom(roomId);
                onJoined(room);
            });
    }

    public void LeaveChatRoom(string roomId)
    {
        // The room is dropped locally before the leave request goes out, so it vanishes at once
        // regardless of the server's reply.
        _rooms.Remove(roomId);
        _netConnection.Protocol.SendBsonOperation(new LeaveChatRoomRequest {RoomId = roomId});
    }

    public ChatRoom GetPrivateChatRoom(long playerId)
    {
        // The room id is derived from both player ids through the balance data. If no room exists
        // yet, one is built locally with the two users, stored, and asked for message history.
        string roomId = Balance.CommonBalance.GetPrivateChatRoomId(playerId, _netConnection.PublicProfile.Id);
        ChatRoom room = GetRoom(roomId);
        if (room == null)
        {
            List<ChatRoomUser> users = new List<ChatRoomUser>
            {
                new ChatRoomUser {UserId = _netConnection.PublicProfile.Id},
                new ChatRoomUser {UserId = playerId}
            };
            room = new ChatRoom(this, roomId, users, 0, true);
            _rooms.Add(roomId, room);
            room.RequestMoreMessages(true);
        }
        return room;
    }

    public ChatLogic(NetworkConnection netConnection)
    {
        _netConnection = netConnection;
        _subscriptions.Add(_netConnection.EventHandler.Subscribe<ChatMessagesEvent>(OnEvent));
    }

    private void OnEvent(ChatMessagesEvent chatMessages)
    {
        // An event with neither users nor messages is treated as the room being closed.
        if (chatMessages.Users != null || chatMessages.Messages != null)
        {
            ChatRoom chatRoom = GetRoom(chatMessages.RoomId);
            if (chatRoom == null)
            {
                chatRoom = new ChatRoom(this, chatMessages);
                _rooms.Add(chatMessages.RoomId, chatRoom);
                // A new room always raises the room-updated event, but an existing room raises it
                // only when the user list changed.
                _chatRoomUpdated.Raise(chatRoom);
            }
            else
            {
                chatRoom.OnChatMessagesEvent(chatMessages);
                if (chatMessages.Users != null)
                    _chatRoomUpdated.Raise(chatRoom);
            }

            UpdateUnreadMessageNotifiers();
        }
        else
        {
            OnRemoveChat(chatMessages.RoomId);
        }
    }

    public void OnRemoveChat(string roomId)
    {
        _rooms.Remove(roomId);
    }

    public void UpdateUnreadMessageNotifiers()
    {
        int privateUnreadCount = 0;
        foreach(var room in Rooms)
        {
            if(room.Value.IsPrivate())
            {
                privateUnreadCount += room.Value.GetUnreadMessageCount();
            }
        }
        
        if (_unreadPrivateChatMessageCountChanged != null)
            _unreadPrivateChatMessageCountChanged.Raise(privateUnreadCount);
        
        ChatRoom clanRoom = null;
        // A clan id of 0 skips the clan room. Example: private rooms with 2 and 3 unread plus a
        // clan room with 4 give 5 private and 9 total.
        long clanId = _netConnection.ClanLogic.ClanData.Id;
        if (clanId != 0)
            clanRoom = GetRoom(Balance.CommonBalance.GetClanChatRoomId(clanId));

        int unreadCount = privateUnreadCount;
        if (clanRoom != null)
            unreadCount += clanRoom.GetUnreadMessageCount();

        if (_unreadTotalChatMessageCountChanged != null)
            _unreadTotalChatMessageCountChanged.Raise(unreadCount);
    }
}

using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Operations;

/// <summary>
/// One chat room the client holds (ChatLogic.Rooms): its users and the messages received so far,
/// in the order of their ids, oldest first. Messages newer than every message held are new: they
/// raise OnNewMessage and, when another user wrote them, count as unread.
/// </summary>
public class ChatRoom
{
    private ChatLogic _chatLogic;
    private string _roomId;
    private bool _isPrivate;
    private int _unreadCount;
    private List<ChatRoomUser> _users;
    private List<ChatMessage> _messages = new List<ChatMessage>();

    public string RoomId { get { return _roomId; } }

    public List<ChatMessage> Messages { get { return _messages; } }

    private WeakEvent<ChatMessage> _newMessage = new WeakEvent<ChatMessage>();

    public event WeakEvent<ChatMessage>.EventDelegate OnNewMessage
    {
        add { _newMessage.Add(value); }
        remove { _newMessage.Remove(value); }
    }

    /// <summary>
    /// A room the server sent; it is private when its id is a private room id.
    /// </summary>
    public ChatRoom(ChatLogic chatLogic, ChatMessagesEvent e)
        : this(chatLogic, e.RoomId, e.Users, e.UnreadCount, Balance.CommonBalance.IsChatRoomPrivate(e.RoomId))
    {
        AddMessages(e.Messages, false);
    }

    public ChatRoom(ChatLogic chatLogic, string roomId, List<ChatRoomUser> users, int unreadCount, bool isPrivate)
    {
        _chatLogic = chatLogic;
        _roomId = roomId;
        _users = users ?? new List<ChatRoomUser>();
        _unreadCount = unreadCount;
        _isPrivate = isPrivate;
    }

    public bool IsPrivate()
    {
        return _isPrivate;
    }

    public int GetUnreadMessageCount()
    {
        return _unreadCount;
    }

    /// <summary>
    /// The first user of the room who is not the player (the partner of a private room), or 0.
    /// </summary>
    public long GetOtherPlayerId()
    {
        long myId = _chatLogic.NetworkConnection.PublicProfile.Id;
        foreach (var user in _users)
        {
            if (user.UserId != myId)
                return user.UserId;
        }
        return 0;
    }

    /// <summary>
    /// Users, when sent, replace the room's users. Messages already held are not added again.
    /// </summary>
    public void OnChatMessagesEvent(ChatMessagesEvent e)
    {
        if (e.Users != null)
            _users = e.Users;

        AddMessages(e.Messages, true);
    }

    /// <summary>
    /// Asks the server for a page of messages: the newest ones, or those older than the oldest
    /// message held. They come back as a ChatMessagesEvent of this room.
    /// </summary>
    public void RequestMoreMessages(bool newest)
    {
        var request = new GetChatMessagesRequest { RoomId = _roomId };
        if (!newest && _messages.Count > 0)
            request.BeforeMessageId = _messages[0].Id;

        _chatLogic.NetworkConnection.Protocol.SendBsonOperation(request);
    }

    private void AddMessages(List<ChatMessage> messages, bool notify)
    {
        if (messages == null)
            return;

        var sorted = new List<ChatMessage>(messages);
        sorted.Sort((left, right) => left.Id.CompareTo(right.Id));
        foreach (var message in sorted)
        {
            int index = _messages.FindIndex(x => x.Id >= message.Id);
            if (index == -1)
            {
                // newer than every message held
                _messages.Add(message);
                if (notify)
                {
                    if (message.Data != null && message.Data.UserId != _chatLogic.NetworkConnection.PublicProfile.Id)
                        ++_unreadCount;
                    _newMessage.Raise(message);
                }
            }
            else if (_messages[index].Id != message.Id)
            {
                _messages.Insert(index, message);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Heroes.Client.NetworkClient;
using Heroes.Common;
using Heroes.Common.Game;
using Heroes.Common.Operations;
using Xunit;
using GameClient = Heroes.Client.NetworkClient.Client;

namespace Heroes.Tests
{
    // ClanLogic and ChatLogic as the game server's events reach the client's NetworkConnection.
    [Collection("Balance")]
    public class ClanChatTests
    {
        private const long Me = 7;
        private const long Other = 9;

        private readonly ServerSocket _server = new ServerSocket();
        private readonly GameClient _client;
        private readonly ChatLogic _chat;
        private readonly ClanLogic _clans;

        private readonly List<ChatMessage> _newMessages = new List<ChatMessage>();
        private readonly List<long> _removedFromClan = new List<long>();
        private readonly List<long> _membersChanged = new List<long>();
        private int _totalUnread = -1;
        private ChatRoom _joined;

        public ClanChatTests()
        {
            TestBalance.Load();
            // NetworkConnection opens its game client itself; here it gets one on a socket the
            // test plays the server on, and the profile the game server would have sent.
            var connection = new NetworkConnection("test", new Uri("ws://127.0.0.1:1"), AuthServiceProvider.Local, "user", "pass", "en", "", null);
            _client = new GameClient(_server);
            Set(connection, "_gameClient", _client);
            Set(connection, "_protocol", new NetworkProtocolEx(connection, _client.Protocol));
            Set(connection, "_loginData", new EnterTheGameEvent { PublicProfile = new PublicProfile { Id = Me } });
            _chat = new ChatLogic(connection);
            _clans = new ClanLogic(connection);
            Set(connection, "_chatLogic", _chat);
            Set(connection, "_clanLogic", _clans);
        }

        [Fact]
        public void ClanLogicFollowsTheClanTheServerDescribes()
        {
            _clans.OnClanMemberChanged += OnMemberChanged;
            _clans.OnRemovedFromClan += OnRemoved;

            // Outside a clan, the player's own entry carries the join requests.
            Push(new ClanDataEvent { UsersChanged = new List<ClanMember> { Member(Me, ClanRole.None, joinRequestTo: 5) } });
            Assert.Equal(0, _clans.ClanData.Id);
            Assert.Equal(5, _clans.Me.Data.JoinRequests[0].ClanId);

            bool joined = false;
            _clans.JoinClan(5, () => joined = true);
            var request = Assert.IsType<JoinClanRequest>(_server.LastRequest);
            Assert.Equal(5, request.ClanId);
            Push(new ClanDataEvent { Id = 5, Settings = new ClanSettings { Name = "Wolves", Type = ClanType.Open },
                Users = new List<ClanMember> { Member(Other, ClanRole.Leader), Member(Me, ClanRole.Member) },
                UsersChanged = new List<ClanMember> { Member(Me, ClanRole.Member) } });
            Respond();
            Assert.True(joined);
            Assert.Equal(5, _clans.ClanData.Id);
            Assert.Equal(ClanRole.Member, _clans.Me.Data.Role);
            Assert.Equal(new long[] { Me }, _membersChanged);

            Push(new ClanDataEvent { Id = 5, Settings = new ClanSettings { Name = "Wolves" }, Users = new List<ClanMember> { Member(Me, ClanRole.Leader) } });
            Push(new ClanDataEvent());
            Assert.Equal(new long[] { Other, 0 }, _removedFromClan);   // 0: the player left the clan
        }

        [Fact]
        public void ClanMembersActOnlyBelowTheirOwnRank()
        {
            var leader = Member(1, ClanRole.Leader);
            var member = Member(2, ClanRole.Member);
            Push(new ClanDataEvent { Id = 5, Users = new List<ClanMember> { leader, Member(Me, ClanRole.Coleader), member } });

            Assert.True(_clans.CanChangeClanSettings());
            Assert.True(_clans.CanKickClanMember(member));
            Assert.False(_clans.CanKickClanMember(leader));
            Assert.False(_clans.CanChangeClanMemberRole(member, ClanRole.Coleader));
            Assert.False(_clans.CanChangeClanMemberRole(member, ClanRole.None));
        }

        [Fact]
        public void ChatLogicKeepsTheRoomsAndCountsTheirUnreadMessages()
        {
            Push(new ClanDataEvent { Id = 5, Users = new List<ClanMember> { Member(Me, ClanRole.Member) } });
            _chat.OnUnreadTotalChatMessageCountChanged += OnTotalUnread;
            Assert.Equal(0, _totalUnread);

            Push(new ChatMessagesEvent { RoomId = "clan_5", Users = Users(Me, Other), Messages = Messages((1, Other), (2, Me)), UnreadCount = 1 });
            var clanRoom = _chat.GetRoom("clan_5");
            clanRoom.OnNewMessage += OnNewMessage;
            Assert.Equal(1, _totalUnread);

            Push(new ChatMessagesEvent { RoomId = "clan_5", Messages = Messages((3, Other), (4, Me)) });
            Push(new ChatMessagesEvent { RoomId = "private_7_9", Users = Users(Me, Other), Messages = Messages((5, Other)), UnreadCount = 1 });
            Assert.Equal(new long[] { 1, 2, 3, 4 }, clanRoom.Messages.ConvertAll(x => x.Id));
            Assert.Equal(new long[] { 3, 4 }, _newMessages.ConvertAll(x => x.Id));
            Assert.Equal(2, clanRoom.GetUnreadMessageCount());
            Assert.Equal(3, _totalUnread);
            Assert.True(_chat.GetRoom("private_7_9").IsPrivate());
            Assert.Equal(Other, _chat.GetRoom("private_7_9").GetOtherPlayerId());

            Push(new ChatMessagesEvent { RoomId = "clan_5" });   // no longer in the room
            Assert.Null(_chat.GetRoom("clan_5"));
        }

        [Fact]
        public void JoiningARoomAnswersWithTheRoomTheServerSent()
        {
            _chat.JoinChatRoom("global_en", OnJoined);
            Assert.Equal("global_en", Assert.IsType<JoinChatRoomRequest>(_server.LastRequest).RoomId);

            Push(new ChatMessagesEvent { RoomId = "global_en", Users = Users(Me, Other), Messages = Messages((10, Other)) });
            Respond();

            Assert.Same(_chat.GetRoom("global_en"), _joined);
            Assert.Equal(10, _joined.Messages[0].Id);
        }

        [Fact]
        public void OlderMessagesOfAPrivateRoomAreNotUnread()
        {
            var room = _chat.GetPrivateChatRoom(Other);
            Assert.Equal("private_7_9", Assert.IsType<GetChatMessagesRequest>(_server.LastRequest).RoomId);

            Push(new ChatMessagesEvent { RoomId = "private_7_9", Messages = Messages((20, Other), (21, Other)) });
            room.RequestMoreMessages(false);
            Assert.Equal(20, Assert.IsType<GetChatMessagesRequest>(_server.LastRequest).BeforeMessageId);
            Push(new ChatMessagesEvent { RoomId = "private_7_9", Messages = Messages((18, Other), (19, Other)) });

            Assert.Equal(new long[] { 18, 19, 20, 21 }, room.Messages.ConvertAll(x => x.Id));
            Assert.Equal(2, room.GetUnreadMessageCount());
        }

        private void OnNewMessage(ChatMessage message) { _newMessages.Add(message); }
        private void OnRemoved(ClanMember member) { _removedFromClan.Add(member.UserId); }
        private void OnMemberChanged(ClanMember member) { _membersChanged.Add(member.UserId); }
        private void OnTotalUnread(int count) { _totalUnread = count; }
        private void OnJoined(ChatRoom room) { _joined = room; }

        private void Push(IOperation evt)
        {
            _server.Incoming.Enqueue(BsonHelper.ToBson(new OperationEvent { OperationCode = (short)evt.Code, Data = BsonHelper.ToBson(evt) }));
            _client.Service();
        }

        // Answers the last request, as the game server does once its events are sent.
        private void Respond()
        {
            _server.Incoming.Enqueue(BsonHelper.ToBson(new OperationResponse { PacketSequenceNumber = _server.LastSequenceNumber }));
            _client.Service();
        }

        private static ClanMember Member(long userId, ClanRole role, long joinRequestTo = 0)
        {
            var data = new ClanMemberData { Role = role };
            if (joinRequestTo != 0)
                data.JoinRequests = new List<JoinRequest> { new JoinRequest { ClanId = joinRequestTo } };
            return new ClanMember { UserId = userId, Data = data };
        }

        private static List<ChatRoomUser> Users(params long[] ids)
        {
            return new List<long>(ids).ConvertAll(id => new ChatRoomUser { UserId = id });
        }

        private static List<ChatMessage> Messages(params (long id, long userId)[] messages)
        {
            return new List<(long id, long userId)>(messages).ConvertAll(m => new ChatMessage
            {
                Id = m.id,
                Data = new ChatMessage.MessageData { UserId = m.userId, Text = "text " + m.id }
            });
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        // The client's socket, with the test on the server's end.
        private class ServerSocket : IClientSocket
        {
            public readonly Queue<byte[]> Incoming = new Queue<byte[]>();
            public IOperation LastRequest;
            public int LastSequenceNumber;

            public string error { get { return null; } }
            public ClientSocketState ReadyState { get { return ClientSocketState.OPEN; } }
            public void Connect() { }
            public void Close() { }
            public void Dispose() { }

            public void Send(byte[] buffer)
            {
                var request = (OperationRequest)BsonHelper.FromBson(new MemoryStream(buffer), null);
                LastSequenceNumber = request.PacketSequenceNumber;
                LastRequest = (IOperation)BsonHelper.FromBson(new MemoryStream(request.Data), null);
            }

            public byte[] Recv()
            {
                return Incoming.Count > 0 ? Incoming.Dequeue() : null;
            }
        }
    }
}

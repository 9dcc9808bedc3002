// Game server stand-in: the clans (create, find, join or ask to join and the reply, leave, kick,
// roles, settings, the requests for units and the donations) and the chat rooms (a clan's, a
// private one between two players, any other by name). A change reaches every online member as a
// ClanDataEvent before the answer, as ClanLogic expects; a chat message reaches the room's users.
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;

namespace Heroes.GameServer
{
    /// <summary>
    /// A clan as the server keeps it: its members and the players asking to join.
    /// </summary>
    public class Clan
    {
        public long Id { get; set; }
        public ClanSettings Settings { get; set; }
        public List<Player> Members { get; } = new List<Player>();
        public List<Player> JoinRequests { get; } = new List<Player>();

        public ClanInfo Info()
        {
            return new ClanInfo
            {
                Id = Id,
                Settings = Settings,
                UsersCount = Members.Count,
                MaxUsersCount = Balance.CommonBalance.MaxClanSize,
                Summary = new ClanSummary
                {
                    Score = Members.Sum(m => GameServer.Rating(m)),
                    AttacksWon = Members.Sum(m => m.Profile.Counters.RaidWonCount),
                    DefencesWon = Members.Sum(m => m.Profile.Counters.DefenceWonCount)
                }
            };
        }
    }

    public partial class GameServer
    {
        private const int ChatPageSize = 50;

        private readonly Dictionary<long, Clan> _clans = new Dictionary<long, Clan>();
        private readonly Dictionary<string, List<ChatMessage>> _chatRooms = new Dictionary<string, List<ChatMessage>>();
        private long _lastClanId;
        private long _lastDonateRequestId;
        private long _lastChatMessageId;

        public IEnumerable<Clan> Clans { get { return _clans.Values; } }

        private bool AnswerClan(Player player, object op, out object answer)
        {
            answer = null;
            var balance = Balance.CommonBalance;
            var me = player.ClanMember;
            if (op is CreateClanRequest)
                CreateClan(player, ((CreateClanRequest)op).Settings);
            else if (op is FindClanRequest)
            {
                var find = (FindClanRequest)op;
                var found = find.Id != 0 ? _clans.Values.Where(c => c.Id == find.Id)
                    : _clans.Values.Where(c => c.Settings.Name.IndexOf(find.Name ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
                answer = new FindClanResponse { Clans = found.Select(c => c.Info()).ToList() };
            }
            else if (op is JoinClanRequest)
                Join(player, Find(((JoinClanRequest)op).ClanId));
            else if (op is ReplyJoinRequest)
            {
                var reply = (ReplyJoinRequest)op;
                var clan = MyClan(player);
                var asking = clan.JoinRequests.Find(p => p.Public.Id == reply.RequestId);
                Refuse(asking == null || !balance.CanAcceptJoinRequests(me.Role));
                if (reply.Accept)
                    AddMember(clan, asking, ClanRole.Member);
                else
                    DropJoinRequest(clan, asking);
                NotifyClan(clan, asking);
                SendClanData(asking);
            }
            else if (op is LeaveClanRequest)
                RemoveMember(MyClan(player), player);
            else if (op is KickClanMemberRequest)
            {
                var clan = MyClan(player);
                var member = clan.Members.Find(p => p.Public.Id == ((KickClanMemberRequest)op).UserId);
                Refuse(member == null || !balance.CanKickClanMember(me.Role, member.ClanMember.Role));
                RemoveMember(clan, member);
            }
            else if (op is ChangeClanMemberRoleRequest)
            {
                var change = (ChangeClanMemberRoleRequest)op;
                var clan = MyClan(player);
                var member = clan.Members.Find(p => p.Public.Id == change.UserId);
                Refuse(member == null || !balance.CanChangeClanMemberRole(me.Role, member.ClanMember.Role, change.Role));
                member.ClanMember.Role = change.Role;
                NotifyClan(clan, member);
            }
            else if (op is ChangeClanSettingsRequest)
            {
                var clan = MyClan(player);
                Refuse(!balance.CanChangeClanSettings(me.Role));
                ValidateSettings(((ChangeClanSettingsRequest)op).Settings, clan);
                clan.Settings = ((ChangeClanSettingsRequest)op).Settings;
                NotifyClan(clan);
            }
            else if (op is RequestUnits)
            {
                var clan = MyClan(player);
                var now = player.Profile.CurrentThinkTime;
                Refuse(me.DonateRequest != null && now < me.DonateRequest.RequestStartTime + balance.DonateRequestCooldown);
                int size = player.Profile.MapManager.ClanCastle.GetComponent<TypeLevelComponent>().BalanceData.DonateRequestSize;
                me.DonateRequest = new UnitsRequest
                {
                    Id = ++_lastDonateRequestId,
                    RequestStartTime = now,
                    UnitsRequested = Math.Max(0, size - player.Profile.DonatedArmy.GetUnitsCount())
                };
                NotifyClan(clan, player);
            }
            else if (op is DonateUnits)
                Donate(player, (DonateUnits)op);
            else
                return false;
            return true;
        }

        /// <summary>
        /// A refusal the code has no own error for: the client shows it as a passing error.
        /// </summary>
        private static void Refuse(bool refused)
        {
            if (refused)
                throw new TempErrorException();
        }

        private Clan Find(long clanId)
        {
            Clan clan;
            Refuse(!_clans.TryGetValue(clanId, out clan));
            return clan;
        }

        private static Clan MyClan(Player player)
        {
            Refuse(player.Clan == null);
            return player.Clan;
        }

        private void ValidateSettings(ClanSettings settings, Clan clan)
        {
            Refuse(settings == null);
            Validate(TextRestrictions.ClanName, settings.Name);
            if (settings.Slogan != null)
                Validate(TextRestrictions.ClanSlogan, settings.Slogan);
            if (settings.Rules != null)
                Validate(TextRestrictions.ClanRules, settings.Rules);
            if (_clans.Values.Any(c => c != clan && string.Equals(c.Settings.Name, settings.Name, StringComparison.OrdinalIgnoreCase)))
                throw new CreateClanRequest.NameAlreadyExistException();
        }

        private void CreateClan(Player player, ClanSettings settings)
        {
            Refuse(player.Clan != null);
            ValidateSettings(settings, null);
            var clan = new Clan { Id = ++_lastClanId, Settings = settings };
            _clans.Add(clan.Id, clan);
            AddMember(clan, player, ClanRole.Leader);
            NotifyClan(clan, player);
        }

        /// <summary>
        /// An open clan takes the player in; a closed one keeps the request for its leaders.
        /// </summary>
        private void Join(Player player, Clan clan)
        {
            Refuse(player.Clan != null);
            if (clan.Settings.Type == ClanType.Open)
            {
                AddMember(clan, player, ClanRole.Member);
                NotifyClan(clan, player);
                return;
            }
            if (!clan.JoinRequests.Contains(player))
            {
                clan.JoinRequests.Add(player);
                player.ClanMember.JoinRequests.Add(new JoinRequest { ClanId = clan.Id, RequestStartTime = player.Profile.CurrentThinkTime });
            }
            NotifyClan(clan, player);
            SendClanData(player);
        }

        private void AddMember(Clan clan, Player player, ClanRole role)
        {
            if (clan.Members.Count >= Balance.CommonBalance.MaxClanSize)
                throw new ClanIsFullException();
            Refuse(player.Clan != null);
            foreach (var other in _clans.Values)
                other.JoinRequests.Remove(player);
            player.ClanMember.JoinRequests.Clear();
            player.ClanMember.Role = role;
            player.Clan = clan;
            clan.Members.Add(player);
        }

        private static void DropJoinRequest(Clan clan, Player player)
        {
            clan.JoinRequests.Remove(player);
            player.ClanMember.JoinRequests.RemoveAll(r => r.ClanId == clan.Id);
        }

        /// <summary>
        /// A member leaves or is kicked: a leader who leaves hands the clan on to the highest
        /// member left; the last one out ends the clan.
        /// </summary>
        private void RemoveMember(Clan clan, Player player)
        {
            clan.Members.Remove(player);
            player.Clan = null;
            player.ClanMember.Role = ClanRole.None;
            player.ClanMember.DonateRequest = null;
            if (clan.Members.Count == 0)
            {
                _clans.Remove(clan.Id);
                foreach (var asking in clan.JoinRequests.ToList())
                    DropJoinRequest(clan, asking);
            }
            else if (!clan.Members.Any(m => m.ClanMember.Role == ClanRole.Leader))
                clan.Members.OrderByDescending(m => m.ClanMember.Role).First().ClanMember.Role = ClanRole.Leader;
            NotifyClan(clan);
            SendClanData(player);
            string room = Balance.CommonBalance.GetClanChatRoomId(clan.Id);
            player.ChatRooms.Remove(room);
            if (player.Session != null)
                player.Session.SendEvent(new ChatMessagesEvent { RoomId = room });
        }

        private void Donate(Player donor, DonateUnits donate)
        {
            var clan = MyClan(donor);
            var balance = Balance.CommonBalance;
            var receiver = clan.Members.Find(m => m != donor && m.ClanMember.DonateRequest != null && m.ClanMember.DonateRequest.Id == donate.DonateId);
            Refuse(receiver == null || donate.Unit == null || !balance.CanDonateUnit(donor.Profile, donate.Unit));
            var request = receiver.ClanMember.DonateRequest;
            Refuse(donor.Profile.CurrentThinkTime > request.RequestStartTime + balance.DonateRequestLength);
            if (request.UnitsRecieved >= request.UnitsRequested)
                throw new DonateUnits.DonateRequestIsFullException();
            request.UnitsRecieved += 1;
            donor.ClanMember.TotalDonatedUnits += 1;
            receiver.ClanMember.TotalReceivedUnits += 1;
            receiver.SendTask(new ApplyProfileDataEvent
            {
                DonatedUnits = new List<ApplyProfileDataEvent.UnitData> { new ApplyProfileDataEvent.UnitData { Unit = donate.Unit, PlayerId = donor.Public.Id } }
            });
            NotifyClan(clan, donor, receiver);
        }

        private static ClanMember Entry(Player player)
        {
            return new ClanMember { UserId = player.Public.Id, Data = player.ClanMember };
        }

        /// <summary>
        /// The clan as the player sees it: the whole clan, or outside a clan the player's own entry
        /// with the join requests.
        /// </summary>
        private static void SendClanData(Player player, params Player[] changed)
        {
            if (player.Session == null)
                return;
            var clan = player.Clan;
            if (clan == null)
            {
                player.Session.SendEvent(new ClanDataEvent { UsersChanged = new List<ClanMember> { Entry(player) } });
                return;
            }
            player.Session.SendEvent(new ClanDataEvent
            {
                Id = clan.Id,
                Settings = clan.Settings,
                Users = clan.Members.Select(Entry).ToList(),
                UsersChanged = changed.Select(Entry).ToList(),
                ActiveJoinRequests = clan.JoinRequests.Select(Entry).ToList()
            });
        }

        private static void NotifyClan(Clan clan, params Player[] changed)
        {
            foreach (var member in clan.Members)
                SendClanData(member, changed);
        }

        private bool AnswerChat(Player player, object op)
        {
            if (op is JoinChatRoomRequest)
            {
                string room = ((JoinChatRoomRequest)op).RoomId;
                CheckChatRoom(player, room);
                player.ChatRooms.Add(room);
                SendChatRoom(player, room, true, 0);
            }
            else if (op is LeaveChatRoomRequest)
                player.ChatRooms.Remove(((LeaveChatRoomRequest)op).RoomId);
            else if (op is GetChatMessagesRequest)
            {
                var get = (GetChatMessagesRequest)op;
                CheckChatRoom(player, get.RoomId);
                SendChatRoom(player, get.RoomId, false, get.BeforeMessageId);
            }
            else if (op is ShareBattleReplayRequest)
            {
                // The one request that writes to a chat room: a text, with a battle replay or not.
                var share = (ShareBattleReplayRequest)op;
                CheckChatRoom(player, share.ChatRoomId);
                Refuse(player.Public.BannedFromChatUntil > Time.Now.Seconds);
                var message = new ChatMessage
                {
                    Id = ++_lastChatMessageId,
                    Data = new ChatMessage.MessageData { UserId = player.Public.Id, Text = share.Text, CreatedAt = player.Profile.CurrentThinkTime, BattleReplayId = share.ReplayId }
                };
                Messages(share.ChatRoomId).Add(message);
                foreach (var user in ChatUsers(share.ChatRoomId).Where(u => u.Session != null))
                {
                    user.ChatRead[share.ChatRoomId] = message.Id;
                    user.Session.SendEvent(new ChatMessagesEvent { RoomId = share.ChatRoomId, Messages = new List<ChatMessage> { message } });
                }
            }
            else
                return false;
            return true;
        }

        private List<ChatMessage> Messages(string room)
        {
            List<ChatMessage> messages;
            if (!_chatRooms.TryGetValue(room, out messages))
                _chatRooms.Add(room, messages = new List<ChatMessage>());
            return messages;
        }

        /// <summary>
        /// A clan's room is its members'; a private room is the two players'; any other room is
        /// open to all.
        /// </summary>
        private void CheckChatRoom(Player player, string room)
        {
            var balance = Balance.CommonBalance;
            Refuse(string.IsNullOrEmpty(room));
            if (balance.IsChatRoomClan(room))
                Refuse(player.Clan == null || balance.GetClanChatRoomId(player.Clan.Id) != room);
            else if (balance.IsChatRoomPrivate(room))
                Refuse(!_players.Any(p => p != player && balance.GetPrivateChatRoomId(p.Public.Id, player.Public.Id) == room));
        }

        private IEnumerable<Player> ChatUsers(string room)
        {
            var balance = Balance.CommonBalance;
            if (balance.IsChatRoomClan(room))
                return _clans.Values.Where(c => balance.GetClanChatRoomId(c.Id) == room).SelectMany(c => c.Members);
            if (balance.IsChatRoomPrivate(room))
                return _players.Where(p => _players.Any(o => o != p && balance.GetPrivateChatRoomId(o.Public.Id, p.Public.Id) == room));
            return _players.Where(p => p.ChatRooms.Contains(room));
        }

        /// <summary>
        /// A page of the room's messages (the newest, or those before a message) and, on joining,
        /// its users and the count of messages of others the player has not been sent yet.
        /// </summary>
        private void SendChatRoom(Player player, string room, bool join, long before)
        {
            var messages = Messages(room);
            long read;
            player.ChatRead.TryGetValue(room, out read);
            var evt = new ChatMessagesEvent { RoomId = room, Messages = messages.Where(m => before == 0 || m.Id < before).Reverse().Take(ChatPageSize).Reverse().ToList() };
            if (join)
            {
                evt.Users = ChatUsers(room).Select(p => new ChatRoomUser { UserId = p.Public.Id }).ToList();
                evt.UnreadCount = messages.Count(m => m.Id > read && m.Data.UserId != player.Public.Id);
            }
            if (messages.Count > 0)
                player.ChatRead[room] = Math.Max(read, messages[messages.Count - 1].Id);
            player.Session.SendEvent(evt);
        }
    }
}

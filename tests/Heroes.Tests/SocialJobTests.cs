/*
 * Tests features that need the server's answer or a second player, such as clans, chat, ratings,
 * admin requests, gifts, daily quests, events and logins. Each test gets its own Game, because
 * xUnit makes a new instance per test, and both players are signed in by the constructor. A test
 * calls a client service, then pumps the game until a callback fires or some client state changes,
 * and finally checks the client profile and often the server-side profile after Sync. Done and Ask
 * turn callback-style calls into blocking waits. Admin opens a separate admin socket on first use
 * and services it inside the pump loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Client.NetworkClient;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using Heroes.Common.Operations.Admin;
using Xunit;
using GameClient = Heroes.Client.NetworkClient.Client;

namespace Heroes.Tests
{
    /// <summary>
    /// The jobs that need the server's answer or another player, each from sign-in through the
    /// client's own services against the server stand-in.
    /// </summary>
    public class SocialJobTests : IDisposable
    {
        /// <summary>
        /// Created once per test instance and disposed in Dispose, so no players, clans or logins
        /// carry over from one test to the next.
        /// </summary>
        private readonly Game _game = new Game();
        private readonly Game.Client _me;
        private readonly Game.Client _other;
        /// <summary>
        /// Stays null until the first Admin call in a test, and is reused for every later admin
        /// request in that test.
        /// </summary>
        private GameClient _admin;

        public SocialJobTests()
        {
            // Every test starts with exactly these two players online. The count of two in
            // AdminListsPlayersAddsALoginAndSwapsPlayers matches these two sign-ins.
            _me = _game.SignIn("me");
            _other = _game.SignIn("other");
        }

        public void Dispose()
        {
            // Cheats.Enabled is a static that TopPlayersLeagueTableAndOnlineRating turns on.
            // Turning it off here keeps it from carrying into later tests, which run one at a time
            // in the same process because the assembly disables parallel runs.
            Cheats.Enabled = false;
            _game.Dispose();
        }

        /// <summary>
        /// Used on both the client's PrivateProfile and the server's OnServer.Profile, so a test
        /// can check that the two sides hold the same amount.
        /// </summary>
        private static int Premium(PrivateProfile profile)
        {
            return profile.Items.GetItemCount(CurrencyItem.Premium);
        }

        private static int Gold(PrivateProfile profile)
        {
            return profile.Items.GetItemCount(CurrencyItem.Gold);
        }

        /// <summary>
        /// Calls a service that answers through a callback and waits for it.
        /// </summary>
        private static bool Done(Game.Client client, Action<Action> call)
        {
            // The callback given to call only flips this local flag. Pump then runs until the flag
            // is set, and its result is returned so callers can assert that the answer came.
            bool done = false;
            call(() => done = true);
            return client.Pump(() => done);
        }

        private static T Ask<T>(Game.Client client, IOperation request) where T : class
        {
            T answer = null;
            // done() runs before Extract, so the wait ends even if Extract throws; in that case
            // answer stays null. Ask<object> is used where only the acknowledgement matters.
            Done(client, done => client.Connection.Protocol.SendBsonOperation(request, response =>
            {
                done();
                answer = response.Extract<T>();
            }));
            return answer;
        }

        private static long Id(Game.Client client)
        {
            // The player id used in requests and compared across sign-ins to tell whether two
            // logins reach the same profile.
            return client.Connection.PublicProfile.Id;
        }

        /// <summary>
        /// An admin request sent through the project's own Client to the server list's admin
        /// address.
        /// </summary>
        private T Admin<T>(IOperation request) where T : class
        {
            if (_admin == null)
            {
                // Connects to the admin address of the "local" entry in the server list, using the
                // project's own websocket client rather than a Game.Client.
                _admin = new GameClient(new ClientWebSocketImpl(new Uri(_game.Server.ServerList.Servers["local"].AdminAddress)));
                // The connect callback is ignored; readiness is judged by polling State in the
                // next line.
                _admin.Connect(state => { });
                // The admin client only makes progress when Service() is called, so it is called
                // inside the predicate. _me.Pump is only the loop that keeps the game running
                // while the socket opens.
                _me.Pump(() => { _admin.Service(); return _admin.State == ClientSocketState.OPEN; });
            }
            T answer = null;
            bool answered = false;
            _admin.Protocol.SendBsonOperation(request, 0, response =>
            {
                answered = true;
                answer = response.Extract<T>();
            });
            // Same polling pattern while waiting for the answer. Unlike Done, the pump result is
            // not asserted here; a missing answer shows up as null.
            _me.Pump(() => { _admin.Service(); return answered; });
            return answer;
        }

        private ClanLogic Clans(Game.Client client)
        {
            return client.Connection.ClanLogic;
        }

        private long CreateClan(Game.Client client, string name, ClanType type)
        {
            // The clan id is read from ClanData only after the callback has fired, so it is the id
            // the server gave.
            Assert.True(Done(client, done => Clans(client).CreateClan(new ClanSettings { Name = name, Type = type }, done)));
            return Clans(client).ClanData.Id;
        }

        [Fact]
        public void PlayerInfoOfAnotherPlayer()
        {
            // _other gets a clan first, so the player info has clan fields to check.
            long clanId = CreateClan(_other, "Hawks", ClanType.Open);
            PlayerInfo info = null;
            // WithStatistics is the level asked for, and the assertions on Statistics.ClanData
            // below rely on it.
            _me.Connection.RequestPlayerName(Id(_other), GetPlayerNameRequest.PlayerInfoLevel.WithStatistics, i => info = i);
            Assert.True(_me.Pump(() => info != null));
            Assert.Equal(_other.Connection.PublicProfile.PlayerName, info.Name);
            Assert.True(info.IsOnline);
            Assert.Equal("Hawks", info.ClanName);
            Assert.Equal(ClanRole.Leader, info.Statistics.ClanData.Role);
            Assert.Equal(clanId, info.Statistics.ClanData.ClanInfo.Id);
        }

        [Fact]
        public void PlayerInfosComeInTheOrderAskedWithAnUnknownId()
        {
            PlayerInfo unknown = null;
            PlayerInfo other = null;
            // Id 999 belongs to no player; its answer carries a null Name.
            _me.Connection.RequestPlayerName(999, GetPlayerNameRequest.PlayerInfoLevel.Basic, i => unknown = i);
            _me.Connection.RequestPlayerName(Id(_other), GetPlayerNameRequest.PlayerInfoLevel.Basic, i => other = i);
            // Only the second answer is awaited. Reading unknown.Name afterwards relies on answers
            // coming in the order asked: if they did not, unknown would still be null and the read
            // would throw.
            Assert.True(_me.Pump(() => other != null));
            Assert.Equal(_other.Connection.PublicProfile.PlayerName, other.Name);
            Assert.Null(unknown.Name);
        }

        [Fact]
        public void TheMastersAuthKeySignsInToTheSameProfile()
        {
            // GameManager keeps the key; AuthorizationManager.GetAuthData signs in with it from then on.
            var key = _me.AuthKey;
            // Signing in again through CommonAccount with the stored username and password reaches
            // the same player id.
            var again = _game.SignIn(key.Username, AuthServiceProvider.CommonAccount, key.Password);
            Assert.Equal(Id(_me), Id(again));
            Assert.Equal(key.Username, again.AuthKey.Username);
        }

        [Fact]
        public void AWrongPasswordOrAnUnknownCommonAccountIsRefused()
        {
            // Combines _me's username with _other's password. A refused sign-in shows as a
            // disconnect with AuthDataExpired, and the test waits for that.
            var wrong = new Game.Client(_game, _me.AuthKey.Username, AuthServiceProvider.CommonAccount, _other.AuthKey.Password);
            Assert.True(wrong.Pump(() => wrong.Connection.DisconnectedCause == DisconnectCause.AuthDataExpired));
            var unknown = new Game.Client(_game, "made-up", AuthServiceProvider.CommonAccount, "");
            Assert.True(unknown.Pump(() => unknown.Connection.DisconnectedCause == DisconnectCause.AuthDataExpired));

            // Adds a Local login with a password to _other. Signing in under that name without the
            // password is refused, while the name with "secret" reaches _other's id.
            Admin<object>(new AddAuthRequest { PlayerId = Id(_other), Username = "admin-made", Password = "secret", AuthProvider = AuthServiceProvider.Local });
            var noPassword = new Game.Client(_game, "admin-made");
            Assert.True(noPassword.Pump(() => noPassword.Connection.DisconnectedCause == DisconnectCause.AuthDataExpired));
            Assert.Equal(Id(_other), Id(_game.SignIn("admin-made", AuthServiceProvider.Local, "secret")));
        }

        [Fact]
        public void TheShutdownNoticeComesBeforeTheServerStops()
        {
            ShutdownEvent notice = null;
            // The subscription is kept in a variable, and GC.KeepAlive at the end keeps it
            // reachable until the assertions are done.
            var subscription = _me.Connection.EventHandler.Subscribe<ShutdownEvent>(e => notice = e);
            // Shutdown comes first so the notice can go out; Dispose then stops the server, and
            // the client sees ConnectionLost.
            _game.Server.Shutdown();
            _game.Server.Dispose();
            Assert.True(_me.Pump(() => _me.Connection.DisconnectedCause == DisconnectCause.ConnectionLost));
            Assert.NotNull(notice);
            // Near enough for GameManager's countdown to show it.
            Assert.Contains(Balance.CommonBalance.ServerShutdownNotificationTimes, t => t.ToNetTime() >= notice.ShutdownTime - notice.CurrentTime);
            GC.KeepAlive(subscription);
        }

        [Fact]
        public void TopPlayersLeagueTableAndOnlineRating()
        {
            // Enabled for the CheatRequest below; Dispose turns it back off.
            Cheats.Enabled = true;
            // Execute waits until the server-side items show 30 rating for _other.
            _other.Execute(new CheatRequest { ResourcesToCheat = new ItemStorage(CurrencyItem.Rating, 30) },
                server => server.ServerItems.GetItemCount(CurrencyItem.Rating) == 30);

            GetTopPlayersResponse top = null;
            Assert.True(Done(_me, done => _me.Connection.CommonLogic.RequestTopPlayers(r => { top = r; done(); })));
            // _other is listed first because of the 30 rating from the cheat, with _me after it.
            Assert.Equal(new[] { Id(_other), Id(_me) }, top.Data.Select(e => e.PlayerId));
            Assert.Equal(30, top.Data[0].Score);

            Heroes.Common.Ratings.LeagueTable table = null;
            Assert.True(Done(_me, done => _me.Connection.CommonLogic.RequestMyLeagueTable(t => { table = t; done(); })));
            Assert.Equal(new[] { Id(_other), Id(_me) }, table.Data.Select(e => e.PlayerId));
            // The league table's end must lie after the client's current think time.
            Assert.True(table.EndTime > _me.Connection.CurrentThinkTime);

            GetOnlineRatingResponse rating = null;
            Assert.True(Done(_me, done => _me.Connection.CommonLogic.RequestOnlineRating(r => { rating = r; done(); })));
            Assert.Equal(1, rating.TableId);
            Assert.Equal(2, rating.Data.Count);
            GetOnlineRatingTopPlayersResponse arena = null;
            Assert.True(Done(_me, done => _me.Connection.CommonLogic.RequestOnlineRatingTopPlayers(r => { arena = r; done(); })));
            Assert.Equal(2, arena.Data.Count);
        }

        [Fact]
        public void CreateFindAndJoinAClanThenTopClans()
        {
            // An Open clan lets _other join directly, without a join request.
            long clanId = CreateClan(_me, "Wolves", ClanType.Open);
            Assert.Equal(ClanRole.Leader, Clans(_me).Me.Data.Role);

            FindClanResponse found = null;
            // The search text "wol" matches "Wolves", and Single asserts that exactly one clan is
            // found.
            Assert.True(Done(_other, done => Clans(_other).FindClan("wol", r => { found = r; done(); })));
            Assert.Equal(clanId, found.Clans.Single().Id);

            Assert.True(Done(_other, done => Clans(_other).JoinClan(clanId, done)));
            Assert.Equal(clanId, Clans(_other).ClanData.Id);
            Assert.Equal(ClanRole.Member, Clans(_other).Me.Data.Role);
            // The leader learns of the new member through the server's push, so _me is pumped
            // instead of waiting on a callback.
            Assert.True(_me.Pump(() => Clans(_me).ClanData.Users.Count == 2));

            GetTopClansResponse top = null;
            Assert.True(Done(_me, done => _me.Connection.CommonLogic.RequestTopClans(r => { top = r; done(); })));
            Assert.Equal(2, top.Data.Single().UsersCount);
        }

        [Fact]
        public void AskToJoinAClosedClanAndTheLeaderAccepts()
        {
            long clanId = CreateClan(_me, "Ravens", ClanType.Closed);
            // For a Closed clan the callback fires, but the player is not a member yet.
            // ClanData.Id stays 0 and a pending join request is recorded instead.
            Assert.True(Done(_other, done => Clans(_other).JoinClan(clanId, "let me in", done)));
            Assert.Equal(0, Clans(_other).ClanData.Id);
            Assert.Equal(clanId, Clans(_other).Me.Data.JoinRequests.Single().ClanId);
            Assert.True(_me.Pump(() => Clans(_me).ClanData.ActiveJoinRequests.Count == 1));

            // The reply names the request by the asking user's id, which is taken from the
            // leader's ActiveJoinRequests.
            Ask<object>(_me, new ReplyJoinRequest { Accept = true, RequestId = Clans(_me).ClanData.ActiveJoinRequests[0].UserId });
            // The accepted player learns of membership through a push, so _other is pumped until
            // its clan id matches.
            Assert.True(_other.Pump(() => Clans(_other).ClanData.Id == clanId));
            Assert.Empty(Clans(_me).ClanData.ActiveJoinRequests);
            Assert.Equal(2, Clans(_me).ClanData.Users.Count);
        }

        [Fact]
        public void RequestAndDonateUnits()
        {
            long clanId = CreateClan(_me, "Bears", ClanType.Open);
            Assert.True(Done(_other, done => Clans(_other).JoinClan(clanId, done)));
            // Only the text is passed here; the expected count of 5 units is what the server sets
            // on the request.
            Assert.True(Done(_other, done => Clans(_other).CreateUnitsRequest("send archers", done)));
            var request = Clans(_other).Me.Data.DonateRequest;
            Assert.Equal(5, request.UnitsRequested);
            Assert.True(_me.Pump(() => Clans(_me).ClanData.Users.Any(u => u.Data.DonateRequest != null)));

            // Donates one swordsman_1 unit against the request id read from _other's clan data.
            Ask<object>(_me, new DonateUnits { DonateId = request.Id, Unit = new Unit("swordsman_1") });
            Assert.True(_other.Pump(() => _other.Connection.PrivateProfile.DonatedArmy.GetUnitsCount() == 1));
            // Sync brings the server-side profile up to date, so it can be compared with the
            // donated army the client already shows.
            _other.Sync();
            Assert.Equal(1, _other.OnServer.Profile.DonatedArmy.GetUnitsCount());
            Assert.Equal(1, Clans(_other).Me.Data.DonateRequest.UnitsRecieved);
            // The donor's TotalDonatedUnits reaches the leader's clan data through a push.
            Assert.True(_me.Pump(() => Clans(_me).Me.Data.TotalDonatedUnits == 1));
        }

        [Fact]
        public void KickAMemberThenLeave()
        {
            long clanId = CreateClan(_me, "Foxes", ClanType.Open);
            Assert.True(Done(_other, done => Clans(_other).JoinClan(clanId, done)));
            Assert.True(_me.Pump(() => Clans(_me).ClanData.Users.Count == 2));
            var member = Clans(_me).ClanData.Users.Single(u => u.UserId == Id(_other));
            // A plain member may not kick the leader, while the leader may kick the member.
            Assert.False(Clans(_other).CanKickClanMember(Clans(_other).ClanData.Users.Single(u => u.UserId == Id(_me))));
            Assert.True(Clans(_me).CanKickClanMember(member));
            Assert.True(Done(_me, done => Clans(_me).KickClanMember(member.UserId, done)));
            // The leader's member list is already updated when the kick callback fires; the kicked
            // player only learns of it through a push.
            Assert.Single(Clans(_me).ClanData.Users);
            Assert.True(_other.Pump(() => Clans(_other).ClanData.Id == 0));

            // After the kick the leader is the last member, so leaving empties the server's clan
            // list.
            Assert.True(Done(_me, done => Clans(_me).LeaveClan(done)));
            Assert.Equal(0, Clans(_me).ClanData.Id);
            Assert.Empty(_game.Server.Clans);
        }

        [Fact]
        public void ClanChatMessageReachesTheOtherMember()
        {
            long clanId = CreateClan(_me, "Owls", ClanType.Open);
            Assert.True(Done(_other, done => Clans(_other).JoinClan(clanId, done)));
            // The chat room id is derived from the clan id by the balance, so both members reach
            // the same room.
            string room = Balance.CommonBalance.GetClanChatRoomId(clanId);
            ChatRoom mine = null;
            ChatRoom theirs = null;
            Assert.True(Done(_me, done => _me.Connection.ChatLogic.JoinChatRoom(room, r => { mine = r; done(); })));
            Assert.True(Done(_other, done => _other.Connection.ChatLogic.JoinChatRoom(room, r => { theirs = r; done(); })));
            Assert.NotNull(mine);

            // Sent with only a room and a text and without a callback. The other member receives
            // it as a chat message, which also counts as unread.
            _me.Connection.Protocol.SendBsonOperation(new ShareBattleReplayRequest { ChatRoomId = room, Text = "hello" });
            Assert.True(_other.Pump(() => theirs.Messages.Count == 1));
            Assert.Equal("hello", theirs.Messages[0].Data.Text);
            Assert.Equal(Id(_me), theirs.Messages[0].Data.UserId);
            Assert.Equal(1, theirs.GetUnreadMessageCount());
        }

        [Fact]
        public void AClanNeedsANameAndAFullClanTakesNobody()
        {
            // A raw CreateClanRequest with an empty name. Calling Extract on the answer is
            // expected to leave TextLengthNotValidException in LastError, and no clan is created.
            Assert.True(Done(_me, done => _me.Connection.Protocol.SendBsonOperation(new CreateClanRequest { Settings = new ClanSettings { Name = "" } },
                response => { done(); response.Extract(); })));
            Assert.IsType<TextLengthNotValidException>(_me.LastError);
            Assert.Equal(0, Clans(_me).ClanData.Id);

            long clanId = CreateClan(_me, "Lynxes", ClanType.Open);
            // MaxClanSize is changed on the process-wide balance after the clan exists, so
            // creation is unaffected and the leader alone fills the clan.
            Balance.CommonBalance.MaxClanSize = 1;
            bool joined = false;
            // The callback is not called on a refusal, so the test waits for LastError instead of
            // using Done.
            Clans(_other).JoinClan(clanId, () => joined = true);
            Assert.True(_other.Pump(() => _other.LastError != null));
            Assert.False(joined);
            Assert.IsType<ClanIsFullException>(_other.LastError);
            Assert.Equal(0, Clans(_other).ClanData.Id);
        }

        [Fact]
        public void AnAdminsGiftReachesThePlayerAndIsAccepted()
        {
            // The admin gift carries 7 premium currency and reaches the player through a push.
            Admin<object>(new AddGiftRequest { PlayerId = Id(_me), Gift = new Gift { Message = "welcome", Items = new ItemStorage(CurrencyItem.Premium, 7) } });
            Assert.True(_me.Pump(() => _me.Connection.PrivateProfile.Gifts.Count == 1));
            _me.Sync();
            Assert.Single(_me.OnServer.Profile.Gifts);

            int premium = Premium(_me.Connection.PrivateProfile);
            // Execute waits until the server-side gift list is empty. Both sides should then show
            // 7 more premium.
            _me.Execute(new AcceptGiftRequest { GiftId = 0 }, server => server.Profile.Gifts.Count == 0);
            Assert.Equal(premium + 7, Premium(_me.Connection.PrivateProfile));
            Assert.Equal(premium + 7, Premium(_me.OnServer.Profile));
        }

        [Fact]
        public void AdminListsPlayersAddsALoginAndSwapsPlayers()
        {
            // Searching by id returns only _other.
            var list = Admin<ListPlayersResponse>(new ListPlayersRequest { RequestString = Id(_other).ToString(), RequestType = ListPlayersRequest.RequestStringType.Id });
            Assert.Equal(_other.Connection.PublicProfile.PlayerName, list.Players.Single().Name);
            Assert.Equal(2, Admin<ListPlayersResponse>(new ListPlayersRequest { RequestString = "player" }).Players.Count);

            // This second Local login is added without a password, and signing in with the name
            // alone then works for it. In AWrongPasswordOrAnUnknownCommonAccountIsRefused, a login
            // with a password refuses a name-only sign-in.
            Admin<object>(new AddAuthRequest { PlayerId = Id(_me), Username = "me-too", AuthProvider = AuthServiceProvider.Local });
            var info = Admin<Heroes.Common.Operations.Admin.GetPlayerInfoResponse>(new GetPlayerInfoRequest { PlayerId = Id(_me) });
            Assert.Equal(new[] { "me", "me-too" }, info.AuthDatas.Where(a => a.AuthProvider == AuthServiceProvider.Local).Select(a => a.Username));
            Assert.Equal(Id(_me), Id(_game.SignIn("me-too")));

            // After the swap, each login name reaches the other player's id.
            Admin<object>(new SwapPlayersRequest { PlayerId1 = Id(_me), PlayerId2 = Id(_other) });
            Assert.Equal(Id(_other), Id(_game.SignIn("me")));
            Assert.Equal(Id(_me), Id(_game.SignIn("other")));
        }

        [Fact]
        public void AdminBansAPlayer()
        {
            // The ban runs for one hour from now.
            var until = Heroes.Common.NetworkFramework.Time.Now + Heroes.Common.NetworkFramework.Time.FromSeconds(3600);
            Admin<object>(new BanPlayerRequest { PlayerId = Id(_other), BannedFromChatUntil = until, BannedFromGameUntil = until });
            var info = Admin<Heroes.Common.Operations.Admin.GetPlayerInfoResponse>(new GetPlayerInfoRequest { PlayerId = Id(_other) });
            Assert.Equal(until, info.BannedFromGameUntil);
            // Server state is read from the test thread, so the server's SyncRoot lock is taken.
            // The ban takes _other offline.
            Assert.True(_me.Pump(() => { lock (_game.Server.SyncRoot) return !_game.Server.FindPlayer(Id(_other)).Public.IsOnline; }));

            var again = new Game.Client(_game, "other");
            // A new sign-in of the banned player ends with FatalErrorException and never becomes
            // ready.
            Assert.True(again.Pump(() => again.Connection.DisconnectedCause == DisconnectCause.FatalErrorException));
            Assert.False(again.Connection.IsReady);
        }

        [Fact]
        public void NewDailyQuestsFromTheServerOneFinishedOneSkipped()
        {
            // The slot list is read once and checked again after pumping, so the assertions rely
            // on the manager updating this same list.
            var slots = _me.Connection.PrivateProfile.DailyQuestManager.Slots;
            // The server fills two daily slots, and after Sync the server's slots hold the same
            // quest ids.
            Assert.True(_me.Pump(() => slots.Count(s => s.QuestId != 0) == 2));
            _me.Sync();
            Assert.Equal(slots.Select(s => s.QuestId), _me.OnServer.Profile.DailyQuestManager.Slots.Select(s => s.QuestId));
            // The indexes of quests 503 and 502 are kept as build and raid and used for the close
            // and skip steps below.
            int build = slots.FindIndex(s => s.QuestId == 503);
            int raid = slots.FindIndex(s => s.QuestId == 502);
            var quest = Balance.QuestBalance.GetData(503);
            Assert.Equal(QuestState.Active, quest.GetState(_me.Connection.QuestExecutionContext));

            var mine = _me.Connection.PrivateProfile.MapManager.CastleMap.NetManager.NetObjects
                .Single(o => o.GetComponent<TypeLevelComponent>().BalanceData.Type == "gold_mine");
            // Starts the gold mine upgrade. Wait(121) is expected to cover it, after which quest
            // 503 is finished.
            _me.Execute(new StartUpgradeRequest { Id = mine.NetId }, server => true);
            _me.Wait(121);
            Assert.True(_me.Pump(() => quest.GetState(_me.Connection.QuestExecutionContext) == QuestState.Finished));
            _me.Sync();
            int gold = Gold(_me.Connection.PrivateProfile);
            // CloseQuest adds the 100 gold reward to the client right away; Sync then shows the
            // same gold on the server and an empty slot there.
            _me.Connection.DailyQuestLogic.CloseQuest(build);
            Assert.Equal(gold + 100, Gold(_me.Connection.PrivateProfile));
            _me.Sync();
            Assert.Equal(Gold(_me.Connection.PrivateProfile), Gold(_me.OnServer.Profile));
            Assert.Equal(0, _me.OnServer.Profile.DailyQuestManager.Slots[build].QuestId);

            int premium = Premium(_me.Connection.PrivateProfile);
            // SkipQuest empties the slot locally at once, while the replacement quest arrives
            // later from the server.
            _me.Connection.DailyQuestLogic.SkipQuest(raid);
            Assert.Equal(0, slots[raid].QuestId);
            // The first skip of the day is free; the slot gets the one daily quest not in a slot.
            Assert.True(_me.Pump(() => slots[raid].QuestId == 503));
            _me.Sync();
            Assert.Equal(503, _me.OnServer.Profile.DailyQuestManager.Slots[raid].QuestId);
            // Premium on the server is unchanged, and the free skip refresh time matches on both
            // sides.
            Assert.Equal(premium, Premium(_me.OnServer.Profile));
            Assert.Equal(_me.Connection.PrivateProfile.DailyQuestManager.FreeSkipNextRefreshTime, _me.OnServer.Profile.DailyQuestManager.FreeSkipNextRefreshTime);
        }

        [Fact]
        public void PlayTheGamblingGame()
        {
            GamblingGameEvent cards = null;
            _me.Connection.EventHandler.Subscribe<GamblingGameEvent>(e => cards = e);
            // After subscribing, the server sends a GamblingGameEvent that carries the cards.
            _me.Connection.Protocol.SendBsonOperation(new SubscribeGamblingGameRequest());
            Assert.True(_me.Pump(() => cards != null));
            Assert.Equal(Balance.GamblingGameBalance.CardsInGame, cards.Cards.Count);

            var play = new PlayGamblingGameRequest { CardBalanceId = cards.Cards[0].BalanceId };
            play.Prepare(_me.Connection);
            var result = Ask<PlayGamblingGameResponse>(_me, play);
            // The play count and refresh time are checked on the server profile right after the
            // answer, without a Sync.
            Assert.Equal(1, _me.OnServer.Profile.GamblingGamesPlayed);
            Assert.Equal(_me.Connection.PrivateProfile.FreeGamblingGameNextRefreshTime, _me.OnServer.Profile.FreeGamblingGameNextRefreshTime);
            // WinCardBalanceId is either 0 or the chosen card's id.
            Assert.Contains(result.WinCardBalanceId, new[] { 0, play.CardBalanceId });
            // A win arrives as a gift holding the card's reward; after a loss the first card's
            // probability does not drop.
            if (result.WinCardBalanceId != 0)
            {
                Assert.True(_me.Pump(() => _me.Connection.PrivateProfile.Gifts.Count == 1));
                Assert.Equal(Balance.GamblingGameBalance.GetData(play.CardBalanceId).Reward, _me.Connection.PrivateProfile.Gifts[0].Items);
            }
            else
                Assert.True(result.GamblingGameState.Cards[0].Probability >= cards.Cards[0].Probability);
            // Unsubscribes, then Sync runs so the game processes the request before Dispose.
            _me.Connection.Protocol.SendBsonOperation(new UnsubscribeGamblingGameRequest());
            _me.Sync();
        }

        [Fact]
        public void GameEventsListedAndAScoreCountedOnTheLeaderboard()
        {
            var events = _me.Connection.GameEventsLogic.EventList;
            // The game event list arrives from the server and holds the one event "exp_week".
            Assert.True(_me.Pump(() => events.Count == 1));
            var run = events[0];
            Assert.Equal("exp_week", run.Edid);

            // The gold mine's level 1 is worth 10 experience once left.
            var mine = _me.Connection.PrivateProfile.MapManager.CastleMap.NetManager.NetObjects
                .Single(o => o.GetComponent<TypeLevelComponent>().BalanceData.Type == "gold_mine");
            _me.Execute(new StartUpgradeRequest { Id = mine.NetId }, server => true);
            _me.Wait(121);
            _me.Sync();
            // The 10 experience from the upgrade becomes the event score and puts _me in first
            // place.
            Assert.True(_me.Pump(() => _me.Connection.GameEventsLogic.GetScoreData(run.Id).Score == 10));
            Assert.Equal(1, _me.Connection.GameEventsLogic.GetScoreData(run.Id).Place);

            // _other reads the leaderboard, which holds only _me with a score of 10. MyPlace is 0
            // for _other, who has no score.
            var board = Ask<GetLeaderboardResponse>(_other, new GetLeaderboardRequest { Id = GameEventsLogic.CreateLeaderboardId(run.Id), Count = 10 });
            Assert.Equal(Id(_me), board.Data.Single().PlayerId);
            Assert.Equal(10, board.Data[0].Score);
            Assert.Equal(0, board.MyPlace);
        }

        [Fact]
        public void AGameEventReplacedInTheBalanceCountsTheScoreOnce()
        {
            // the event read once more from its file takes the place of the loaded one
            using (var file = System.IO.File.OpenText(System.IO.Path.Combine(Game.DataFolder, "balance", "GameEventsBalance.json")))
                Balance.GameEventsBalance.AddReplaceData(Newtonsoft.Json.JsonSerializer.Create(BsonHelper.DefaultBalanceJsonSerializerSettings)
                    .Deserialize<Heroes.Common.Balance.GameEvents.GameEventsBalance>(new Newtonsoft.Json.JsonTextReader(file)).Data.Single());
            var events = _me.Connection.GameEventsLogic.EventList;
            // After the replace, the list still holds one event.
            Assert.True(_me.Pump(() => events.Count == 1));

            var mine = _me.Connection.PrivateProfile.MapManager.CastleMap.NetManager.NetObjects
                .Single(o => o.GetComponent<TypeLevelComponent>().BalanceData.Type == "gold_mine");
            _me.Execute(new StartUpgradeRequest { Id = mine.NetId }, server => true);
            _me.Wait(121);
            _me.Sync();
            Assert.True(_me.Pump(() => _me.Connection.GameEventsLogic.GetScoreData(events[0].Id).Score > 0));
            // The score is exactly 10, so the replaced event counts the upgrade once and not
            // twice.
            Assert.Equal(10, _me.Connection.GameEventsLogic.GetScoreData(events[0].Id).Score);
        }

        [Fact]
        public void LinkAndUnlinkAnotherLogin()
        {
            // Links the GooglePlay token "g-1" to _me; signing in with that token then reaches
            // _me's id.
            var link = Ask<LinkProfileResponse>(_me, new LinkProfileRequest { AuthServiceProvider = AuthServiceProvider.GooglePlay, AuthToken = "g-1" });
            Assert.Equal(LinkProfileResponse.Result.SUCCESS, link.LinkResult);
            var linked = _game.SignIn("g-1", AuthServiceProvider.GooglePlay);
            Assert.Equal(Id(_me), Id(linked));
            // The same token is already linked to _me, so linking it from _other answers
            // NEED_PROFILE_SWITCH.
            var taken = Ask<LinkProfileResponse>(_other, new LinkProfileRequest { AuthServiceProvider = AuthServiceProvider.GooglePlay, AuthToken = "g-1" });
            Assert.Equal(LinkProfileResponse.Result.NEED_PROFILE_SWITCH, taken.LinkResult);

            // The unlink is sent from the client signed in through the link. After that, signing
            // in with "g-1" no longer reaches _me.
            Ask<object>(linked, new UnlinkProfileRequest { AuthServiceProvider = AuthServiceProvider.GooglePlay });
            Assert.NotEqual(Id(_me), Id(_game.SignIn("g-1", AuthServiceProvider.GooglePlay)));
        }

        [Fact]
        public void AnInAppPurchaseWithoutAStoreReceiptIsRefused()
        {
            int premium = Premium(_me.Connection.PrivateProfile);
            // A receipt naming the store "fake" is answered with Canceled. Premium stays the same
            // on the client and on the server.
            var answer = Ask<InAppPurchaseResponse>(_me, new InAppPurchaseRequest { Receipt = "{\"Store\":\"fake\",\"Payload\":\"gold_pack\"}" });
            Assert.Equal(InAppPurchaseResponse.State.Canceled, answer.Result);
            Assert.Equal(premium, Premium(_me.Connection.PrivateProfile));
            Assert.Equal(premium, Premium(_me.OnServer.Profile));
        }
    }
}

// Game server stand-in: the master and game server the client signs in to, over WebSocket on
// 127.0.0.1, speaking the client's BSON protocol. Each shared operation runs on the server's own
// copy of the player's profile; the other requests get answers computed from the players it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using log4net;

namespace Heroes.GameServer
{
    public partial class GameServer : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GameServer));

        private readonly object _lock = new object();
        private readonly Dictionary<string, Player> _accounts = new Dictionary<string, Player>();
        private readonly Dictionary<string, Player> _tokens = new Dictionary<string, Player>();
        private readonly List<Player> _players = new List<Player>();
        private HttpListener _listener;

        public int Port { get; private set; }

        public string Address { get { return "ws://127.0.0.1:" + Port + "/"; } }

        public IList<Player> Players { get { return _players; } }

        /// <summary>
        /// Held while a request is handled.
        /// </summary>
        public object SyncRoot { get { return _lock; } }

        /// <summary>
        /// The game data (balance) must be loaded first. Port 0 takes any free port.
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Accept);
            log.Info("listening on " + Address);
        }

        /// <summary>
        /// Each WebSocket connection to "/" (the players) or AdminPath is served on its own.
        /// </summary>
        private async Task Accept()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                if (!context.Request.IsWebSocketRequest || (path != "/" && path != AdminPath))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }
                Session session = path == AdminPath ? new AdminSession(this) : new Session(this);
                _ = Task.Run(async () => await session.Run((await context.AcceptWebSocketAsync(null)).WebSocket));
            }
        }

        /// <summary>
        /// Stops listening and closes the players' connections.
        /// </summary>
        public void Dispose()
        {
            if (_listener != null)
                _listener.Close();
            lock (_lock)
            {
                foreach (Player player in _players.Where(p => p.Session != null))
                    player.Session.Close();
            }
        }

        /// <summary>
        /// The shutdown notice to the signed-in players, then the two seconds it gives them (a
        /// message still on its way when the connection closes is lost).
        /// </summary>
        public void Shutdown()
        {
            var now = Time.Now;
            lock (_lock)
            {
                foreach (var player in _players.Where(p => p.Session != null))
                    player.Session.SendEvent(new ShutdownEvent { ShutdownTime = now + Time.FromSeconds(2), CurrentTime = now });
            }
            System.Threading.Thread.Sleep(2000);
        }

        public Player FindPlayer(long id)
        {
            lock (_lock)
                return _players.Find(p => p.Public.Id == id);
        }

        public void OnClosed(Session session)
        {
            lock (_lock)
            {
                if (session.Player != null && session.Player.Session == session)
                {
                    session.Player.Session = null;
                    session.Player.Public.IsOnline = false;
                    if (session.Player.Battle != null)
                        session.Player.Battle.OnDisconnected(session.Player);
                }
            }
        }

        public void Handle(Session session, OperationRequest request)
        {
            lock (_lock)
            {
                object op = request.Data != null ? BsonHelper.FromBson(new MemoryStream(request.Data), null) : null;
                try
                {
                    session.SendResponse(request.PacketSequenceNumber, Answer(session, request, op));
                    AfterAnswer(session, op);
                }
                catch (TempErrorException e)
                {
                    session.SendResponse(request.PacketSequenceNumber, e);
                }
                catch (FatalErrorException e)
                {
                    session.SendResponse(request.PacketSequenceNumber, e);
                }
                catch (Exception e)
                {
                    log.Error("request " + request.OperationCode + " failed: " + e);
                    session.SendError(request.PacketSequenceNumber, e.Message);
                }
            }
        }

        /// <summary>
        /// What the request's answer carries; null for an empty answer.
        /// </summary>
        private object Answer(Session session, OperationRequest request, object op)
        {
            if (op is AuthenticateRequest)
                return Authenticate(session, (AuthenticateRequest)op);
            if (op is EnterTheGameRequest)
            {
                EnterTheGame(session, (EnterTheGameRequest)op);
                return null;
            }

            Player player = session.Player;
            if (player == null)
                throw new EnterTheGameRequest.ClientBannedFromGameException();
            player.Update(Time.FromSeconds(request.TimeStamp));

            if (op is ISharedOperation)
            {
                OperationResult result = ((ISharedOperation)op).Execute(player);
                if (result.Code != ErrorCode.Ok)
                    throw new Exception(result.Message);
                return null;
            }
            if (op is ValidateTextRequest)
            {
                var validate = (ValidateTextRequest)op;
                Validate(validate.Type, validate.Text);
                return null;
            }
            if (op is ChangePlayerNameRequest)
            {
                string name = ((ChangePlayerNameRequest)op).Name;
                Validate(TextRestrictions.PlayerName, name);
                if (_players.Any(p => p != player && p.Public.PlayerName == name))
                    throw new ChangePlayerNameRequest.NameAlreadyExistException();
                player.Public.ChangePlayerName(name);
                return null;
            }
            if (op is GetPlayerNameRequest)
            {
                var infos = new List<PlayerInfo>();
                foreach (long id in ((GetPlayerNameRequest)op).PlayerIds)
                {
                    // One entry per id, in the order asked: the client pairs them by position.
                    Player other = _players.Find(p => p.Public.Id == id);
                    infos.Add(other != null ? Info(other, ((GetPlayerNameRequest)op).InfoLevel) : new PlayerInfo());
                }
                return new GetPlayerInfoResponse { Infos = infos };
            }
            if (op is UpdateQuestStateRequest)
            {
                // The quests run on the server's copy too; closing one (taking its reward) is the
                // player's step.
                var update = (UpdateQuestStateRequest)op;
                Balance.QuestBalance.Process(player.GetQuestExecutionContext());
                var quest = Balance.QuestBalance.GetData(update.Id);
                if (quest != null && update.State == Heroes.Common.Balance.Quests.QuestState.Closed)
                    quest.Close(player.GetQuestExecutionContext());
                return null;
            }
            if (op is UpdatePushTokenRequest)
            {
                var push = (UpdatePushTokenRequest)op;
                if (push.PushSettings != null)
                {
                    foreach (var pair in push.PushSettings)
                        player.Profile.PushNotificationSettings[pair.Key] = pair.Value;
                }
                return null;
            }
            object answer;
            if (AnswerBattle(session, player, request, op, out answer) || AnswerSocial(session, player, request, op, out answer))
                return answer;
            // A request nothing here serves is an error the client shows.
            throw new Exception("the server stand-in does not serve request " + request.OperationCode + (op != null ? " (" + op.GetType().Name + ")" : ""));
        }

        private AuthenticateResponse Authenticate(Session session, AuthenticateRequest request)
        {
            string account = request.AuthProvider + ":" + request.Username;
            Player player;
            string password;
            // A common account is made by the master only; a login with a password kept needs it.
            if (_passwords.TryGetValue(account, out password) ? password != (request.Password ?? "") : request.AuthProvider == AuthServiceProvider.CommonAccount)
                throw new AuthenticateRequest.AuthDataExpired();
            if (!_accounts.TryGetValue(account, out player))
            {
                long id = _players.Count + 1;
                player = new Player(id, "Player " + id, Time.Now) { Server = this };
                _players.Add(player);
                _accounts.Add(account, player);
            }
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = player;
            session.SendEvent(AuthKey(player));
            return new AuthenticateResponse { Addresses = new List<string> { Address }, AuthToken = token };
        }

        /// <summary>
        /// The server's clock, then the profiles, then the answer: the client initializes its copy
        /// of the profile when the answer comes.
        /// </summary>
        private void EnterTheGame(Session session, EnterTheGameRequest request)
        {
            Player player;
            if (request.AuthToken == null || !_tokens.TryGetValue(request.AuthToken, out player))
                throw new AuthenticateRequest.AuthDataExpired();
            if (IsBanned(player))
                throw new EnterTheGameRequest.ClientBannedFromGameException();
            // A second sign-in to the profile closes the older connection.
            if (player.Session != session)
                SignOut(player);
            session.Player = player;
            player.Session = session;
            player.Public.IsOnline = true;
            if (request.Lang != null)
                player.Public.Lang = request.Lang;
            player.Update(Time.Now);
            // What the server runs on its copy before the profile goes out: the server quests
            // (one step each) and the day's ads.
            Balance.ServerQuestBalance.Process(player.GetQuestExecutionContext());
            player.RefillAds();

            // A battle still running goes instead of the profile, until the player attaches to it.
            ServerBattle battle = player.Battle != null && !player.Battle.Finished ? player.Battle : null;
            if (battle != null && request.AttachToBattle)
                battle.Attach(player);
            session.SendEvent(new TimeSyncEvent { ServerTime = Time.Now });
            session.SendEvent(new EnterTheGameEvent { PublicProfile = player.Public, PrivateProfile = battle == null || request.AttachToBattle ? player.Profile : null, ActiveBattle = battle != null ? battle.Type : null });
        }

        /// <summary>
        /// The balance's text restrictions for the kind of text.
        /// </summary>
        private static void Validate(string type, string text)
        {
            TextRestrictions restrictions;
            if (type == null || !Balance.CommonBalance.TextsRestrictions.TryGetValue(type, out restrictions))
                return;
            text = text ?? "";
            if (text.Length < restrictions.MinLength || text.Length > restrictions.MaxLength)
                throw new TextLengthNotValidException(restrictions.MinLength, restrictions.MaxLength);
            if (text.Length > 0 && char.IsWhiteSpace(text[0]))
                throw new TextStartsWithWhitespaceException();
            if (text.Split('\n').Length > restrictions.MaxLineCount)
                throw new TextLineCountNotValidException(restrictions.MaxLineCount);
        }

        private static PlayerInfo Info(Player player, int level)
        {
            var profile = player.Profile;
            var info = new PlayerInfo
            {
                Name = player.Public.PlayerName,
                ClanName = player.Clan != null ? player.Clan.Settings.Name : null,
                IsOnline = player.Public.IsOnline,
                VipDeactivationTime = profile.VipStatusDeactivationTime,
                HeroLevel = profile.Hero.Level,
                TownhallLevel = profile.MapManager.HomeTown != null ? profile.MapManager.HomeTown.GetComponent<Heroes.Common.Game.Map.TypeLevelComponent>().BalanceData.Level : 0,
                Score = player.ServerItems.GetItemCount(CurrencyItem.Rating),
                LastTimeInGame = profile.CurrentThinkTime.Seconds
            };
            if (level >= (int)GetPlayerNameRequest.PlayerInfoLevel.WithStatistics)
            {
                info.Statistics = new PlayerInfoStatistics();
                info.Statistics.Fill(player.GetQuestExecutionContext(), profile);
                if (player.Clan != null)
                    info.Statistics.ClanData = new PlayerInfoStatistics.PlayerInfoClanData { Role = player.ClanMember.Role, TotalDonatedUnits = player.ClanMember.TotalDonatedUnits, ClanInfo = player.Clan.Info() };
            }
            return info;
        }
    }
}

/*
 * Runs the client's login sequence and then serves as the live game context for the rest of the
 * client. Connect opens a websocket to the master server and sends credentials. The reply gives a
 * game server address and token, and the class then reconnects there and sends EnterTheGame.
 * Profile data arrives through an EnterTheGameEvent, which replaces the shared login data. Update
 * must be called every frame: it retries EnterTheGame while no profile is present, advances
 * predicted time, the profile and quests, sends batched player-info lookups, and then services
 * both sockets. Battles, enemy-raid state and quest changes all go through the single
 * NetworkProtocolEx held in _protocol.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Operations;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game.Map;
using Heroes.Common.Game.Battle;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using System.Diagnostics;
using Heroes.Common;
using log4net;

namespace Heroes.Client.NetworkClient
{
    public class NetworkConnection : IGameContext, IQuestEventsProcessor
    {
        /// <summary>
        /// A queued player-info lookup. Because it is a struct, List.Find returns a default value
        /// with null callbacks when nothing matches, and RequestPlayerName uses that null as its
        /// "not found" signal. The callbacks list is a shared reference, so later callers append to
        /// the same entry.
        /// </summary>
        struct PlayerNameRequest
        {
            public long playerId;
            public GetPlayerNameRequest.PlayerInfoLevel infoLevel;
            public List<Action<PlayerInfo>> callbacks;
        }

        public static readonly ILog log = LogManager.GetLogger(typeof(NetworkConnection));

        private string AppVersion;
        private Uri MasterServerAddress;
        private Uri GameServerAddress;
        // input
        private string UserId;
        private string Password;
        private string _lang;
        private string _adid;
        private string AuthToken;
        /// <summary>
        /// The master and game clients never coexist after a switch, because ConnectToMaster and
        /// ConnectToGameServer each call Disconnect first, which nulls both.
        /// </summary>
        private Client _masterClient;
        private Client _gameClient;
        /// <summary>
        /// Set true when either socket reports OPEN and reset by Disconnect.
        /// HandleConnectionStateChange uses it to tell a lost connection from one that never
        /// opened.
        /// </summary>
        private bool _connectionEstablished;
        private Action _onEnterTheGame;
        private Action<TempErrorException> _tmpErrorHandler;
        public string ErrorMessageToShow { get; set; }
        public event Action<NetworkConnectionState> OnConnectionStateChanged;
        public AuthServiceProvider AuthProvider { get; private set; }
        private QuestExecutionContext _questExecutionContext;
        // services
        private CommonLogic _commonLogic;
        private DailyQuestLogic _dailyQuestLogic;
        private ChatLogic _chatLogic;
        private ClanLogic _clanLogic;
        private BattleLogic _battleLogic;
        private OnlineBattleLogic _onlineBattleLogic;
        private GameEventsLogic _gameEventsLogic;
        private NetworkSessionData _sessionData;
        /// <summary>
        /// Rebuilt on every socket OPEN around that client's protocol, so requests go to the master
        /// during authentication and to the game server afterwards.
        /// </summary>
        private NetworkProtocolEx _protocol;

        private List<Action> _serviceActions = new List<Action>();

        /// <summary>
        /// Synced by TimeSyncEvent and advanced in Update. Its predicted time is the clock for the
        /// profile, quests and the player-info cache.
        /// </summary>
        private TimePrediction _timePrediction = new TimePrediction();
        /// <summary>
        /// Starts as an empty event, so PrivateProfile is null until the server sends an
        /// EnterTheGameEvent. Each such event replaces this object wholesale.
        /// </summary>
        private EnterTheGameEvent _loginData = new EnterTheGameEvent();

        public NetworkConnection(string clientVersion, Uri masterServerAddress, AuthServiceProvider authProvider, string userId, string password, string lang, string adid, Action<TempErrorException> tmpErrorHandler)
        {
            _tmpErrorHandler = tmpErrorHandler;
            AppVersion = clientVersion;
            MasterServerAddress = masterServerAddress;
            AuthProvider = authProvider;
            UserId = userId;
            Password = password;
            _lang = lang;
            _adid = adid;
        }

        /// <summary>
        /// True while the game socket is open but no private profile has arrived. Update uses this
        /// condition to decide whether to resend EnterTheGame.
        /// </summary>
        public bool IsUnderAttack 
        {
            get
            {
                return _gameClient != null && _gameClient.State == ClientSocketState.OPEN && _loginData.PrivateProfile == null;
            }
        }
        public Client MasterClient
        {
            get { return _masterClient; }
        }

        /// <summary>
        /// Reads through _gameClient with no null check, so it is usable only after
        /// ConnectToGameServer has created the game client.
        /// </summary>
        public NetworkEventHandler EventHandler 
        {
            get { return _gameClient.EventHandler; }
        }


        public QuestExecutionContext QuestExecutionContext
        {
            get { return _questExecutionContext; }
        }

        public CommonLogic CommonLogic
        {
            get { return _commonLogic; }
        }

        public DailyQuestLogic DailyQuestLogic
        {
            get
            {
                return _dailyQuestLogic;
            }
        }

        public GameEventsLogic GameEventsLogic
        {
            get
            {
                return _gameEventsLogic;
            }
        }

        public ChatLogic ChatLogic
        {
            get { return _chatLogic; }
        }

        public ClanLogic ClanLogic
        {
            get { return _clanLogic; }
        }

        public OnlineBattleLogic OnlineBattleLogic
        {
            get { return _onlineBattleLogic; }
        }

        public NetworkSessionData SessionData
        {
            get { return _sessionData; }
        }

        public NetworkProtocolEx Protocol
        {
            get { return _protocol; }
        }

        /// <summary>
        /// False while an EnterTheGame reply is pending, even if an earlier profile exists. This
        /// keeps Update from ticking a profile that is about to be replaced.
        /// </summary>
        public bool IsReady
        {
            get { 
                return _loginData.PrivateProfile != null && !_waitForEnterTheGameReply; 
            }
        }

        public PrivateProfile PrivateProfile
        {
            get { return _loginData.PrivateProfile; }
        }

        public PublicProfile PublicProfile
        {
            get { return _loginData.PublicProfile; }
        }

        public Heroes.Common.Game.Battle.BattleType.BattleType ActiveBattleAtStart
        {
            get { return _loginData.ActiveBattle; }
        }

        /// <summary>
        /// Predicted server time. RequestPlayerName compares cache stamps against it, and
        /// OnPlayerInfoEvent writes it into those stamps.
        /// </summary>
        public Time CurrentThinkTime
        {
            get { return _timePrediction.PredictedTime; }
        }

        public Time TimeSinceSync
        {
            get { return _timePrediction.TimeSinceSync; }
        }

        public BattleLogic BattleLogic
        {
            get { return _battleLogic; }
        }

        public IBattleStateHandler BattleStateHandler { get; set; }

        public Action<Quest> OnQuestFinished { get; set; }

        /// <summary>
        /// Player-info cache keyed by player id. Each record carries the predicted time it was
        /// stored, for the 60-second freshness check in RequestPlayerName.
        /// </summary>
        private Dictionary<long, PlayerInfoCacheRecord> _playerNames = new Dictionary<long, PlayerInfoCacheRecord>();

        /// <summary>
        /// Lookups waiting to be sent. Update moves one info level's worth into
        /// _playerNameRequestsSent at a time.
        /// </summary>
        private List<PlayerNameRequest> _playerNameRequests = new List<PlayerNameRequest>();

        /// <summary>
        /// The batch currently in flight. While it is non-empty, Update sends no further batch, and
        /// the response is matched to it by index.
        /// </summary>
        private List<PlayerNameRequest> _playerNameRequestsSent = new List<PlayerNameRequest>();

        private List<ISubscription> _subscriptions = new List<ISubscription>();

        public FindEnemyRaidResponse EnemyRaid { get { return _enemyRaid; } }

        public bool EnemySearchInProgress { get { return _enemySearchInProgress; } }
        
        /// <summary>
        /// True whenever no raid result is held, which includes the time while a search is still
        /// running.
        /// </summary>
        public bool IsMyMapMode { get { return _enemyRaid == null; } }

        private FindEnemyRaidResponse _enemyRaid;

        private Time _enemyMapSyncTime;

        private bool _enemySearchInProgress;

        /// <summary>
        /// Handshake stage marker: 0 at Connect, 0.2 when authenticate is sent, 0.5 on its reply,
        /// 0.7 when EnterTheGame is sent, and 1.0 on that reply.
        /// </summary>
        public float ConnectionProgress { get; private set; }

        /// <summary>
        /// Sends a rename only when the name differs. If it does not differ, neither a request nor
        /// onSuccess happens. The public profile and any cached PlayerInfo are updated only inside
        /// the response callback, after Extract.
        /// </summary>
        public void ChangeMyName(string newName, Action onSuccess)
        {
            if (PublicProfile.PlayerName != newName)
            {
                var request = new ChangePlayerNameRequest();
                request.Name = newName;

                Protocol.SendBsonOperation(request, (OperationResponse response) =>
                {
                    response.Extract();
                    PublicProfile.ChangePlayerName(newName);
                    UpdatePlayerInfoInCache(PublicProfile.Id, (PlayerInfo info) => {
                        info.Name = newName;
                    });

                    onSuccess();
                });
            }
        }
        /// <summary>
        /// Basic-level lookups are answered synchronously from the cache when the record is under
        /// 60 seconds of predicted time old. Other levels and stale entries are queued for Update
        /// to send. For example, a record stored at 100 s satisfies a request at 150 s (100+60 &gt;
        /// 150) but not one at 170 s. A forced lookup deletes the cached record first, so it is
        /// always queued.
        /// </summary>
        public void RequestPlayerName(long playerId, GetPlayerNameRequest.PlayerInfoLevel infoLevel, Action<PlayerInfo> onPlayerNameRecieved, bool force = false)
        {
            if (force)
            {
                _playerNames.Remove(playerId);
            }

            PlayerInfoCacheRecord data;

            if (infoLevel == GetPlayerNameRequest.PlayerInfoLevel.Basic && _playerNames.TryGetValue(playerId, out data) && data.LastUpdateTime + Time.FromSeconds(1 * 60) > CurrentThinkTime)
            {
                // On a cache hit, the returned info's VipDeactivationTime is overwritten with the
                // local player's own profile value before the callback runs.
                data.Info.VipDeactivationTime = PrivateProfile.VipStatusDeactivationTime;
                onPlayerNameRecieved(data.Info);
            }
            else
            {
                // Requests for the same player and level share one queue entry, so a duplicate
                // call only adds another callback.
                var listener = _playerNameRequests.Find(req => req.playerId == playerId && req.infoLevel == infoLevel);
                var callbacks = listener.callbacks;
                if (callbacks == null)
                {
                    callbacks = new List<Action<PlayerInfo>>();
                    _playerNameRequests.Add(new PlayerNameRequest
                    {
                        playerId = playerId, infoLevel = infoLevel, callbacks = callbacks
                    });
                }

                callbacks.Add(onPlayerNameRecieved);
            }
        }

        /// <summary>
        /// Does nothing when the player is not cached. Cached records are edited in place, without
        /// changing their timestamp.
        /// </summary>
        public void UpdatePlayerInfoInCache(long playerId, Action<PlayerInfo> onInfo)
        {
            PlayerInfoCacheRecord data;
            if(_playerNames.TryGetValue(playerId, out data))
            {
                onInfo(data.Info);
            }
        }

        /// <summary>
        /// PlayerIds and Infos are read as parallel lists of equal length. Entries are overwritten
        /// and stamped with the current predicted time. Queued callbacks are not invoked from here.
        /// </summary>
        public void OnPlayerInfoEvent(PlayerInfoEvent infoEvent)
        {
            for (var i = 0; i < infoEvent.PlayerIds.Count; i++)
            {
                _playerNames[infoEvent.PlayerIds[i]] = new PlayerInfoCacheRecord
                {
                    Info = infoEvent.Infos[i],
                    LastUpdateTime = CurrentThinkTime
                };
            }
        }

        /// <summary>
        /// The in-progress flag stops a second search from starting. The request is executed
        /// locally first and sent only if that returns Ok. Each call also drops any previously
        /// found raid.
        /// </summary>
        public void SwitchToEnemyMapMode(long revengeId)
        {
            if (!_enemySearchInProgress)
            {
                _enemySearchInProgress = true;
                _enemyMapSyncTime = CurrentThinkTime;
                
                _enemyRaid = null;
                var request = new FindEnemyRaidRequest { RevengeId = revengeId };
                var result = request.Execute(this);
                if (result.Code == ErrorCode.Ok)
                {
                    Protocol.SendBsonOperation(request, (OperationResponse operationResponse) =>
                    {
                        // A reply arriving after the flag was cleared, for example by
                        // SwitchToMyMapMode's cancel reply, is ignored.
                        if (_enemySearchInProgress)
                        {
                            try
                            {
                                var response = operationResponse.Extract<FindEnemyRaidResponse>();

                                // A response without an ArmyOverview leaves _enemyRaid null, so
                                // IsMyMapMode stays true. Only a found raid resets the attempt
                                // counter.
                                if (response.ArmyOverview != null)
                                {
                                    _enemyRaid = response;
                                    EnemyRaidSearchAttempts = 0;
                                }
                            }
                            finally
                            {
                                // Clears the flag even when Extract throws, so a failed reply does
                                // not block later searches.
                                _enemySearchInProgress = false;
                            }
                        }
                    });
                }
            }
        }

        public void ScoutEnemyRaid(Action onFinished)
        {
            // The scout price is deducted from the local profile under the key "sct" before the
            // request goes out. The reply then replaces the held raid result.
            PrivateProfile.Spend("sct", Heroes.Common.Balance.Balance.CommonBalance.EnemySearchScoutPrice);

            Protocol.SendBsonOperation(new ScoutRequest(), (OperationResponse response) =>
            {
                _enemyRaid = response.Extract<FindEnemyRaidResponse>();
                onFinished();
            });
        }

        /// <summary>
        /// The request is sent first and then executed locally. A local error is only logged, and
        /// the held raid is cleared either way. onFinished fires later through the operation's
        /// BattleFinishedEvent.
        /// </summary>
        public void StartEnemyRaid(Action onFinished)
        {
            var operation = new StartEnemyRaidBattleRequest();
            operation.BattleFinishedEvent += (BattleResults results) =>
            {
                onFinished();
            };

            Protocol.SendBsonOperation(operation);

            var result = operation.Execute(this);
            if (result.Code != ErrorCode.Ok)
            {
                log.Error("Error code: " + result.Code + ", message: " + result.Message);
            }
            _enemyRaid = null;
        }

        /// <summary>
        /// Same send-then-execute order as StartEnemyRaid. The battle results reach the caller
        /// through BattleFinishedEvent, and a local error is only logged.
        /// </summary>
        public void StartPveMapBattle(NetworkId zoneNetId, int pointId, Action<BattleResults> onFinished)
        {
            var operation = new AttackPveMapPointRequest()
            {
                ZoneId = zoneNetId,
                PointId = pointId,
            };
            operation.BattleFinishedEvent += (BattleResults results) =>
            {
                onFinished(results);
            };

            Protocol.SendBsonOperation(operation);

            var result = operation.Execute(this);
            if (result.Code != ErrorCode.Ok)
            {
                log.Error("Error code: " + result.Code + ", message: " + result.Message);
            }
        }

        /// <summary>
        /// A cancel is sent only when some raid state exists: a found raid, a nonzero attempt
        /// count, or a search in progress. In that case onFinish waits for the server reply.
        /// Otherwise onFinish runs immediately. The local Execute result is not checked.
        /// </summary>
        public void SwitchToMyMapMode(Action onFinish)
        {
            if (_enemyRaid != null || EnemyRaidSearchAttempts != 0 || _enemySearchInProgress)
            {
                var request = new CancelEnemyRaidRequest();
                request.Execute(this);
                Protocol.SendBsonOperation(request, (OperationResponse response) =>
                {
                    _enemySearchInProgress = false;
                    _enemyRaid = null;
                    onFinish();
                });
            }
            else
            {
                onFinish();        
            }
        }

        /// <summary>
        /// Entry point of the handshake. It resets the retry timer and reply flags so GetState and
        /// IsReady start from a disconnected view. onEnterTheGame is called after every
        /// EnterTheGame reply that finds a private profile, not only the first.
        /// </summary>
        public void Connect(Action onEnterTheGame)
        {
            log.Info("starting network connection");
            _onEnterTheGame = onEnterTheGame;
            _reenterTime = 0;
            _firstEnterTheGameEventReceived = false;
            _waitForEnterTheGameReply = false;
            ConnectionProgress = 0;
            ConnectToMaster();
        }

        /// <summary>
        /// Unlike Disconnect, this leaves the fields and state callbacks in place.
        /// </summary>
        public void Dispose()
        {
            if (_masterClient != null)
            {
                log.Info("disposing master");
                _masterClient.Dispose();
            }
            if (_gameClient != null)
            {
                log.Info("disposing game");
                _gameClient.Dispose();
            }
        }

        /// <summary>
        /// Clears each client's OnStateChanged before disconnecting and then nulls both. Callers
        /// that need observers told about the closure call HandleConnectionStateChange(CLOSED)
        /// themselves, as Service and SendAuthenticate do.
        /// </summary>
        public void Disconnect()
        {
            _connectionEstablished = false;
            if (_masterClient != null)
            {
                log.Info("disconnecting from master");
                _masterClient.OnStateChanged = null;
                _masterClient.Disconnect();
                _masterClient = null;
            }
            if (_gameClient != null)
            {
                log.Info("disconnecting from game");
                _gameClient.OnStateChanged = null;
                _gameClient.Disconnect();
                _gameClient = null;
            }
        }

        /// <summary>
        /// Connected requires an open game socket and at least one EnterTheGame reply. An open game
        /// socket before that reply counts as Connecting, as does any socket that is connecting or
        /// open. Only when both clients are null or closed is the state Disconnected.
        /// </summary>
        public NetworkConnectionState GetState()
        {
            if (_gameClient != null && _gameClient.State == ClientSocketState.OPEN && _firstEnterTheGameEventReceived)
                return NetworkConnectionState.Connected;
            if ((_masterClient != null && _masterClient.State == ClientSocketState.CONNECTING) || 
                (_masterClient != null && _masterClient.State == ClientSocketState.OPEN) || 
                (_gameClient != null && _gameClient.State == ClientSocketState.CONNECTING) ||
                (_gameClient != null && _gameClient.State == ClientSocketState.OPEN))
            {
                return NetworkConnectionState.Connecting;
            }
            else
                return NetworkConnectionState.Disconnected;
        }

        public void ShowTmpError(TempErrorException error)
        {
            if (_tmpErrorHandler != null)
                _tmpErrorHandler(error);
        }


        public DisconnectCause DisconnectedCause { get; private set; }
        public string DisconnectedDebugString { get; private set; }

        /// <summary>
        /// Pumps both clients. The three exception types caught here are handled as shown, while
        /// any other exception propagates to Update's caller. Fatal and server-side errors record a
        /// cause, drop both sockets and notify observers. Temporary errors only reach the handler
        /// given to the constructor.
        /// </summary>
        private void Service()
        {
            try
            {
                if (_masterClient != null)
                {
                    _masterClient.Service();
                }
                if (_gameClient != null)
                {
                    _gameClient.Service();
                }
            }
            catch (TempErrorException error)
            {
                ShowTmpError(error);
            }
            catch (FatalErrorException error)
            {
                DisconnectedCause = DisconnectCause.FatalErrorException;
                DisconnectedDebugString = error.GetType().Name;
                Disconnect();
                HandleConnectionStateChange(ClientSocketState.CLOSED);
            }
            catch (UnknownExceptionAtServer error)
            {
                DisconnectedCause = DisconnectCause.ExceptionAtServer;
                DisconnectedDebugString = error.Message;
                Disconnect();
                HandleConnectionStateChange(ClientSocketState.CLOSED);
            }
        }

        /// <summary>
        /// Only CLOSED triggers anything. A cause already recorded by an error path is kept.
        /// Otherwise an earlier OPEN since the last Disconnect means ConnectionLost, and no OPEN
        /// means ConnectionProblem. For example, a game server that never opens reports
        /// ConnectionProblem, because ConnectToGameServer's Disconnect has just reset
        /// _connectionEstablished.
        /// </summary>
        private void HandleConnectionStateChange(ClientSocketState state)
        {
            if (state == ClientSocketState.CLOSED)
            {
                if (DisconnectedCause == DisconnectCause.None)
                {
                    if (_connectionEstablished)
                    {
                        DisconnectedCause = DisconnectCause.ConnectionLost;
                    }
                    else
                    {
                        DisconnectedCause = DisconnectCause.ConnectionProblem;
                    }
                }
                if (OnConnectionStateChanged != null)
                {
                    OnConnectionStateChanged(GetState());
                }
            }
        }

        /// <summary>
        /// On OPEN it wraps the master client's protocol and authenticates. Observers are notified
        /// before _connectionEstablished is set, which does not matter because OPEN triggers no
        /// notification.
        /// </summary>
        private void ConnectToMaster()
        {
            Disconnect();
            log.Info("connecting to master server");
            _masterClient = new Client(new ClientWebSocketImpl(MasterServerAddress));
            _masterClient.Connect((ClientSocketState state) =>
                {
                    if (state == ClientSocketState.OPEN)
                    {
                        log.Info("successfully connected to master server");
                    }
                    else if (state == ClientSocketState.CLOSED)
                    {
                        log.Info("failed to connect to master server");
                    }
                    HandleConnectionStateChange(state);
                    if (state == ClientSocketState.OPEN)
                    {
                        _connectionEstablished = true;
                        _protocol = new NetworkProtocolEx(this, _masterClient.Protocol);
                        SendAuthenticate();
                    }
                });
            return;
        }

        /// <summary>
        /// The initial Disconnect closes the master socket, so the game server is the only
        /// connection after this point. Every service object is recreated on each OPEN, so
        /// references taken from an earlier connection go stale.
        /// </summary>
        private void ConnectToGameServer()
        {
            Disconnect();
            log.Info("connecting to game server");
            _gameClient = new Client(new ClientWebSocketImpl(GameServerAddress));
            _gameClient.Connect((ClientSocketState state) =>
                {
                    if (state == ClientSocketState.OPEN)
                    {
                        log.Info("successfully connected to game server");
                    }
                    else if (state == ClientSocketState.CLOSED)
                    {
                        log.Info("failed to connect to game server");
                    }
                    HandleConnectionStateChange(state);

                    if (state == ClientSocketState.OPEN)
                    {
                        _connectionEstablished = true;
                        _protocol = new NetworkProtocolEx(this, _gameClient.Protocol);
                        _commonLogic = new CommonLogic(this);
                        _dailyQuestLogic = new DailyQuestLogic(this);
                        _chatLogic = new ChatLogic(this);
                        _clanLogic = new ClanLogic(this);
                        _onlineBattleLogic = new OnlineBattleLogic(this);
                        _gameEventsLogic = new GameEventsLogic(this);
                        SendEnterTheGame();
                    }
                });

            // Subscriptions are registered right away, before the socket opens, so the
            // EnterTheGameEvent and the time sync that follow the request are not missed.
            _subscriptions.Add(_gameClient.EventHandler.Subscribe<EnterTheGameEvent>(OnEnterTheGameEvent));
            _subscriptions.Add(_gameClient.EventHandler.Subscribe<TimeSyncEvent>(OnTimeSyncEvent));
            _subscriptions.Add(_gameClient.EventHandler.Subscribe<ApplyProfileDataEvent>(OnApplyProfileDataEvent));
            _subscriptions.Add(_gameClient.EventHandler.Subscribe<PlayerInfoEvent>(OnPlayerInfoEvent));
        }

        /// <summary>
        /// Any exception other than the two caught here propagates out of the response callback.
        /// </summary>
        private void SendAuthenticate()
        {
            log.Info("sending authenticate request");
            ConnectionProgress = 0.2f;

            var request = new AuthenticateRequest();
            request.ApplicationVersion = AppVersion;
            request.AuthProvider = AuthProvider;
            request.Username = UserId;
            request.Password = Password;
            request.Adid = _adid;

            Protocol.SendBsonOperation(request, (OperationResponse operationResponse) =>
            {
                log.Info("authenticate response received");
                ConnectionProgress = 0.5f;
               
                try {
                                       
                    var response = operationResponse.Extract<AuthenticateResponse>();
                    // An empty address list is treated as a connection problem, and both sockets
                    // are dropped.
                    if (response.Addresses == null || response.Addresses.Count == 0) 
                    {
                        DisconnectedCause = DisconnectCause.ConnectionProblem;
                        Disconnect();
                        HandleConnectionStateChange(ClientSocketState.CLOSED);
                        return;                        
                    }
                        
                    // Only the first address is used.
                    GameServerAddress = new Uri(response.Addresses[0]);
                    // A loopback game address is replaced by the master's URI with only the port
                    // swapped in. The scheme, host and path therefore come from the master
                    // address.
                    if(GameServerAddress.Host.Contains("127.0.0"))
                    {
                        var b = new UriBuilder(MasterServerAddress);
                        b.Port = GameServerAddress.Port;
                        GameServerAddress = b.Uri;
                    }
                    log.Info(string.Format("authenticate response successfullly parsed, GameServerAddress: {0}", GameServerAddress));
                    AuthToken = response.AuthToken;
                    ConnectToGameServer();
                }
                catch (AuthenticateRequest.AuthDataExpired)
                {
                    DisconnectedCause = DisconnectCause.AuthDataExpired;
                    Disconnect();
                    HandleConnectionStateChange(ClientSocketState.CLOSED);
                }
                catch (AuthenticateRequest.ClientOutdatedException)
                {
                    DisconnectedCause = DisconnectCause.ClientOutdated;
                    Disconnect();
                    HandleConnectionStateChange(ClientSocketState.CLOSED);
                }
            });
        }

        /// <summary>
        /// Earliest Update time, in the same seconds passed to Update, at which a missing-profile
        /// retry of EnterTheGame may be sent.
        /// </summary>
        private decimal _reenterTime;
        /// <summary>
        /// True from sending EnterTheGame until its reply. It blocks both IsReady and further
        /// retries.
        /// </summary>
        private bool _waitForEnterTheGameReply;
        private bool _firstEnterTheGameEventReceived;
        /// <summary>
        /// Set by AttachToActiveBattleAtStart. It makes the next EnterTheGame ask the server to
        /// attach to a running battle and prepares a battle logic for it.
        /// </summary>
        private bool _attachToBattleOnEnter;

        /// <summary>
        /// Profile data does not come in this reply. It arrives through the subscribed
        /// EnterTheGameEvent, and the reply handler only reads whatever _loginData holds by then.
        /// </summary>
        private void SendEnterTheGame()
        {
            log.Info("sending enter the game request");
            ConnectionProgress = 0.7f;

            var request = new EnterTheGameRequest();
            request.AuthToken = AuthToken;
            request.Lang = _lang;
            request.AttachToBattle = _attachToBattleOnEnter;
            _waitForEnterTheGameReply = true;
            Protocol.SendBsonOperation(request, (OperationResponse operationResponse) =>
            {
                log.Info("enter the game response received");

                operationResponse.Extract();
                ConnectionProgress = 1.0f;
                
                _firstEnterTheGameEventReceived = true;
                _waitForEnterTheGameReply = false;
                // If no profile is present, IsUnderAttack stays true and Update resends after a
                // 2-second wait. For example, a reply at 10.5 sets 12.5: an Update at 12.0 does
                // nothing, while one at 12.5 resends.
                _reenterTime = _lastUpdateTime + 2.0m;
                
                log.Info("enter the game response successfully extracted");

                if (_loginData.PrivateProfile != null)
                {
                    log.Info("found private profile, initialising");
                    _loginData.PrivateProfile.Initialize(new SystemContext(this), _loginData.PublicProfile.Id, _timePrediction.SyncTime, MapMode.MyMap);
                    // must be thinked after Init, because it requires Context and time to be available
                    _loginData.PrivateProfile.Update(_timePrediction.PredictedTime);
                    // Quest states are initialised against the context built in
                    // OnEnterTheGameEvent, so that event must have carried a profile.
                    Heroes.Common.Balance.Balance.QuestBalance.InitializeStates(_questExecutionContext);
                    // Session data is recreated on every successful re-entry.
                    _sessionData = new NetworkSessionData(this);
                    log.Info("calling OnEnterTheGame event");
                    _onEnterTheGame();

                    // A battle logic prepared for attaching whose controller is still in NONE
                    // after entry is dropped, and the handler is told the battle could not start.
                    if (_battleLogic != null && _battleLogic.BattleController.State == BattleControllerState.NONE)
                    {
                        _battleLogic.Dispose();
                        _battleLogic = null;

                        if (BattleStateHandler != null)
                            BattleStateHandler.OnFailedToStartBattle();
                    }
                }
                
                log.Info("enter the game response processing finished");
            });

            // The attach battle logic is created right after sending, before the reply, so it
            // already exists when the reply handler checks it.
            if (_attachToBattleOnEnter)
            {
                log.Info("_attachToBattleOnEnter=true, preparing");

                DisposeBattleLogic();
                _battleLogic = new BattleLogic(this);
                _battleLogic.Init((ArmySquad)null, (BattleResults result) => {
                    DisposeBattleLogic();
                });

                if (BattleStateHandler != null)
                    BattleStateHandler.OnPrepareToBattle();
            }

        }

        private void OnTimeSyncEvent(TimeSyncEvent timeSyncEvent)
        {
            // Local time is truncated to whole seconds before syncing, so 12.9 is sent as 12 s.
            _timePrediction.Sync(Time.FromSeconds((int)_lastUpdateTime), timeSyncEvent.ServerTime);
        }

        /// <summary>
        /// A profile-less event still replaces _loginData, but it keeps the previous quest context.
        /// </summary>
        private void OnEnterTheGameEvent(EnterTheGameEvent enterTheGameEvent)
        {
            _loginData = enterTheGameEvent;
            if (_loginData.PrivateProfile != null)
            {
                _questExecutionContext = new QuestExecutionContext(_loginData.PrivateProfile, this);
            }
        }

        /// <summary>
        /// Applies the server's profile change locally and then acknowledges it by TaskId.
        /// </summary>
        private void OnApplyProfileDataEvent(ApplyProfileDataEvent applyProfileDataEvent)
        {
            applyProfileDataEvent.ApplyToProfile(PrivateProfile);

            Protocol.SendBsonOperation(new ApplyTaskRequest {
                TaskId = applyProfileDataEvent.TaskId
            });
        }

        private decimal _lastUpdateTime;

        /// <summary>
        /// Nonzero values make SwitchToMyMapMode send a cancel. A successful search resets it to 0.
        /// </summary>
        public int EnemyRaidSearchAttempts { get; set; }

        /// <summary>
        /// Call once per frame with the current time in seconds. Service runs on every call, ready
        /// or not, so the handshake keeps progressing.
        /// </summary>
        public void Update(decimal time)
        {
            _lastUpdateTime = time;

            // Retries EnterTheGame only when no reply is pending and the retry time has passed.
            if (_gameClient != null && _gameClient.State == ClientSocketState.OPEN && IsUnderAttack && !_waitForEnterTheGameReply && _reenterTime <= _lastUpdateTime)
            {
                SendEnterTheGame();
            }

            if (IsReady)
            {
                // Time is truncated to whole seconds, as in OnTimeSyncEvent.
                _timePrediction.Update(Time.FromSeconds((int)time));
                _loginData.PrivateProfile.Update(_timePrediction.PredictedTime);
                Heroes.Common.Balance.Balance.QuestBalance.Process(_questExecutionContext);

                // At most one batch is in flight. It takes the first pending entry's level and
                // every pending entry of that level. For example, pending A/Basic, B/Full and
                // C/Basic sends Basic for A and C, leaving B for a later frame.
                if (_playerNameRequests.Count > 0 && _playerNameRequestsSent.Count == 0)
                {
                    GetPlayerNameRequest.PlayerInfoLevel infoLevel = _playerNameRequests[0].infoLevel;
                    var request = new GetPlayerNameRequest();
                    request.InfoLevel = (int)infoLevel;
                    request.PlayerIds = new List<long>(_playerNameRequests.Count);
                    foreach (var w in _playerNameRequests)
                    {
                        if (w.infoLevel == infoLevel)
                        {
                            request.PlayerIds.Add(w.playerId);
                            _playerNameRequestsSent.Add(w);
                        }
                    }
                    _playerNameRequests.RemoveAll((x) => _playerNameRequestsSent.Contains(x));
                    Protocol.SendBsonOperation(request, (OperationResponse response) => {
                      try
                      {
                        var info_response = response.Extract<GetPlayerInfoResponse>();
                        for(var i=0; i<info_response.Infos.Count; i++)
                        {
                            // Infos are paired with sent entries by position, which relies on the
                            // server answering in request order.
                            _playerNames[_playerNameRequestsSent[i].playerId] = new PlayerInfoCacheRecord
                            {
                                Info = info_response.Infos[i],
                                LastUpdateTime = CurrentThinkTime
                            };
                            foreach (var cb in _playerNameRequestsSent[i].callbacks)
                            {
                                // Each callback is isolated, so one throwing does not stop the
                                // remaining callbacks or cache writes.
                                try
                                {
                                    cb(info_response.Infos[i]);
                                }
                                catch (Exception e)
                                {
                                    log.Fatal("exception while callback handling", e);
                                }
                            }
                        }
                      }
                      finally
                      {
                        // Clearing here lets the next batch go even if Extract throws. In that
                        // case this batch's callbacks are never called.
                        _playerNameRequestsSent.Clear();
                      }
                    });
                }
            }

            Service();
        }

        #region IGameContext implementation

        public PrivateProfile GetPrivateProfile()
        {
            return _loginData.PrivateProfile;
        }

        public PublicProfile GetPublicProfile()
        {
            return _loginData.PublicProfile;
        }

        public FindEnemyRaidResponse GetActiveEnemy()
        {
            return _enemyRaid;
        }

        /// <summary>
        /// Map, battle, loot and experience arguments are not used. Only the army and the result
        /// callback are passed on.
        /// </summary>
        public void StartPveBattle(int mapId, int battleId, IArmy playerArmy, ArmySquad enemyArmy, ItemStorage grabbableLoot, ItemStorage rewardLoot, int exp, BattleResultsDelegate onResults)
        {
            StartBattle(playerArmy, onResults);
        }

        /// <summary>
        /// Needs the game connection to be open, since _commonLogic is created there. The as-cast
        /// gives Init a null squad when the container is not an ArmySquad. The results callback
        /// runs the caller's handler first and then disposes the battle logic.
        /// </summary>
        public void StartBattle(IArmy playerArmy, BattleResultsDelegate onResults)
        {
            if (_battleLogic != null)
            {
                _battleLogic.Dispose();
            }

            _commonLogic.InvalidateBattleLogsAndRatings();

            _battleLogic = new BattleLogic(this);
            _battleLogic.Init(playerArmy.GetArmyContainer() as ArmySquad, (BattleResults results) => {
                onResults(results);
                DisposeBattleLogic();
            });
            
            if (BattleStateHandler != null)
                BattleStateHandler.OnPrepareToBattle();
        }

        public void LogStatistics(string eventName, string data, bool withExtendedData = false)
        {
        }

        /// <summary>
        /// Setting the retry time to now only triggers a resend from Update while no profile is
        /// present. Otherwise the flag takes effect on the next EnterTheGame.
        /// </summary>
        public void AttachToActiveBattleAtStart()
        {
            _attachToBattleOnEnter = true;
            _reenterTime = _lastUpdateTime;
        }

        /// <summary>
        /// Starts with an empty squad. The army presumably comes from the online battle itself.
        /// </summary>
        public void StartOnlineBattle(BattleResultsDelegate onResults)
        {
            if (_battleLogic != null)
            {
                _battleLogic.Dispose();
            }

            _commonLogic.InvalidateBattleLogsAndRatings();

            _battleLogic = new BattleLogic(this);
            _battleLogic.Init(new ArmySquad(), (BattleResults result) => {
                onResults(result);
                DisposeBattleLogic();
            });

            if (BattleStateHandler != null)
                BattleStateHandler.OnPrepareToBattle();
        }

        /// <summary>
        /// Replays get no results callback and do not invalidate logs or ratings. The logic stays
        /// until replaced or disposed.
        /// </summary>
        public void StartBattleReplay(BattleLogEntry logEntry, Heroes.Common.Game.Battle.BattleLogData logData)
        {
            if (_battleLogic != null)
            {
                _battleLogic.Dispose();
            }

            _battleLogic = new BattleLogic(this);
            _battleLogic.Init(logEntry, logData);

            if (BattleStateHandler != null)
                BattleStateHandler.OnPrepareToBattle();
        }

        /// <summary>
        /// Safe to call repeatedly, because it does nothing once the field is null.
        /// </summary>
        public void DisposeBattleLogic()
        {
            if (_battleLogic != null)
            {
                _battleLogic.Dispose();
                _battleLogic = null;
            }
        }
       
        #endregion


        #region IQuestEventsProcessor implementation

        /// <summary>
        /// Local session data is updated when present, the server is told the new state, and finish
        /// observers run only for the Finished state.
        /// </summary>
        void IQuestEventsProcessor.OnQuestStateChanged(Quest quest, QuestState oldState, QuestState newState)
        {
            if (_sessionData != null)
                _sessionData.OnQuestStateChanged(quest);

            Protocol.SendBsonOperation(new UpdateQuestStateRequest { Id = quest.GetId(), State = newState });

            if (newState == QuestState.Finished
                && OnQuestFinished != null)
                OnQuestFinished(quest);
        }

        #endregion

        #region IQuestExecutionContextFactory implementation

        /// <summary>
        /// Returns null until an EnterTheGameEvent carrying a private profile has arrived.
        /// </summary>
        public IQuestExecutionContext GetQuestExecutionContext()
        {
            return QuestExecutionContext;
        }
        #endregion
    }
}

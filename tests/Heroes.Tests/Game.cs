using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Heroes.Client.NetworkClient;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Operations;
using Heroes.GameServer;
using Heroes.Library;

namespace Heroes.Tests
{
    /// <summary>
    /// The shipped game data, and the server stand-in with clients signed in to it as the game's
    /// client signs in.
    /// </summary>
    public sealed class Game : IDisposable
    {
        public static string DataFolder
        {
            get
            {
                string dir = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "Heroes.sln")))
                    dir = Path.GetDirectoryName(dir);
                return Path.Combine(dir, "Heroes.Common", "data");
            }
        }

        /// <summary>
        /// Balance is one static for the process: every test that needs it loads it again.
        /// </summary>
        public static void LoadData()
        {
            BsonHelper.RegisterTypes(true);
            Balance.Initialize(new ServerBalanceStorage(DataFolder), true);
        }

        /// <summary>
        /// The stand-in in this process; null when it runs in its own.
        /// </summary>
        public GameServer.GameServer Server { get; }
        public string Address { get; private set; }
        private readonly Process _process;

        /// <param name="ownProcess">the stand-in runs in its own process, as README starts it, with its own balance</param>
        public Game(bool ownProcess = false)
        {
            LoadData();
            WebSocketSharpImpl.Init();
            if (!ownProcess)
            {
                Server = new GameServer.GameServer();
                Server.Start(0);
                Address = Server.Address;
                return;
            }
            var started = new ManualResetEventSlim();
            _process = Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Heroes.GameServer"), "0 " + DataFolder)
                { RedirectStandardInput = true, RedirectStandardOutput = true });
            _process.OutputDataReceived += (sender, e) =>
            {
                const string marker = "game server stand-in on ";
                if (e.Data != null && e.Data.StartsWith(marker))
                {
                    Address = e.Data.Substring(marker.Length);
                    started.Set();
                }
            };
            _process.BeginOutputReadLine();
            if (!started.Wait(TimeSpan.FromSeconds(20)))
                throw new Exception("the server stand-in did not start");
        }

        public Client SignIn(string login, AuthServiceProvider provider = AuthServiceProvider.Local, string password = "")
        {
            var client = new Client(this, login, provider, password);
            if (!client.Pump(() => client.Connection.IsReady))
                throw new Exception("sign-in failed: " + client.Connection.GetState() + " " + client.Connection.DisconnectedCause + " " + client.Connection.ConnectionProgress);
            return client;
        }

        public void Dispose()
        {
            if (Server != null)
                Server.Dispose();
            else
            {
                _process.StandardInput.Close();
                if (!_process.WaitForExit(10000))
                    _process.Kill();
            }
        }

        public sealed class Client
        {
            private readonly Stopwatch _clock = Stopwatch.StartNew();
            private decimal _skipped;
            private readonly Game _game;

            public NetworkConnection Connection { get; }
            public TempErrorException LastError { get; private set; }

            public Client(Game game, string login, AuthServiceProvider provider = AuthServiceProvider.Local, string password = "")
            {
                _game = game;
                Connection = new NetworkConnection("1.0.0", new Uri(game.Address), provider, login, password, "en", "", e => LastError = e);
                Connection.Connect(() => { });
                // As GameManager: the master's auth key is kept.
                _authKey = Connection.MasterClient.EventHandler.Subscribe<AuthKeyEvent>(e => AuthKey = e);
            }

            private readonly ISubscription _authKey;

            /// <summary>
            /// The common account the master sent at sign-in.
            /// </summary>
            public AuthKeyEvent AuthKey { get; private set; }

            public Player OnServer
            {
                get { return _game.Server.FindPlayer(Connection.PublicProfile.Id); }
            }

            /// <summary>
            /// Runs the client's frames until the condition holds; false after twenty seconds.
            /// </summary>
            public bool Pump(Func<bool> until)
            {
                var limit = Stopwatch.StartNew();
                while (limit.ElapsedMilliseconds < 20000)
                {
                    Connection.Update(Now);
                    if (until())
                        return true;
                    Thread.Sleep(5);
                }
                return false;
            }

            /// <summary>
            /// Lets game time pass at once, as if the client had waited.
            /// </summary>
            public void Wait(int seconds)
            {
                _skipped += seconds;
                Connection.Update(Now);
            }

            /// <summary>
            /// Runs a shared operation as the client does, and waits for the server's copy.
            /// </summary>
            public OperationResult Execute<T>(T operation, Func<Player, bool> onServer) where T : ISharedOperation
            {
                var result = Connection.Protocol.ExecuteSharedOperation(operation);
                Pump(() => { lock (_game.Server.SyncRoot) return onServer(OnServer); });
                return result;
            }

            /// <summary>
            /// A request with an answer: once it is back, the server has handled all sent before.
            /// </summary>
            public void Sync()
            {
                bool answered = false;
                Connection.Protocol.SendBsonOperation(new ValidateTextRequest(), response => answered = true);
                Pump(() => answered);
            }

            private decimal Now
            {
                get { return 1 + _skipped + (decimal)_clock.Elapsed.TotalSeconds; }
            }
        }
    }
}

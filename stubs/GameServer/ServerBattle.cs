// Game server stand-in: one battle, run by the project's own BattleSimulator. Its events go to the
// players in it; the players' commands come back through OnCommand. It starts once the human
// player has loaded it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Operations;

namespace Heroes.GameServer
{
    public partial class ServerBattle : BattleSimulatorCallback
    {
        /// <summary>
        /// The id of a side that only the AI plays.
        /// </summary>
        public const long AiPlayerId = 0;

        private static readonly MathLib.Random _seeds = new MathLib.Random();

        private readonly GameServer _server;
        private readonly List<Player> _humans = new List<Player>();
        private readonly Dictionary<long, BattleResultsDelegate> _onResults = new Dictionary<long, BattleResultsDelegate>();
        private Player _absentDefender;
        private readonly Dictionary<long, CancellationTokenSource> _reconnectTimers = new Dictionary<long, CancellationTokenSource>();

        public ServerBattle(GameServer server, Heroes.Common.Game.Battle.BattleType.BattleType type)
        {
            _server = server;
            Type = type;
            Simulator = new BattleSimulator(type, _seeds.Next(int.MaxValue), this);
        }

        public Heroes.Common.Game.Battle.BattleType.BattleType Type { get; private set; }

        public BattleSimulator Simulator { get; private set; }

        public bool Finished { get; private set; }

        /// <summary>
        /// The player attacks the enemy side; an enemy with no player of its own is the AI's.
        /// </summary>
        public void Start(Player attacker, BattlePlayer attackerSide, BattlePlayer enemySide, BattleResultsDelegate onResults)
        {
            _humans.Add(attacker);
            _onResults[attacker.Public.Id] = onResults;
            attacker.Battle = this;
            // The AI's side is in and playing before the player joins, so the player is sent the
            // battle, not the AI's state, before the start.
            Simulator.RegisterPlayer(enemySide);
            Simulator.EnableAi(enemySide.PlayerId, true);
            Simulator.RegisterPlayer(attackerSide);
            Simulator.PriorityPlayer = attackerSide;
            Simulator.PrepareToStart(OnFinished);
        }

        /// <summary>
        /// A raid: the defender's side is the AI's, and its results go into the defender's
        /// profile when the battle ends, unless the defender signs in and attaches to the battle.
        /// </summary>
        public void StartRaid(Player attacker, BattlePlayer attackerSide, Player defender, BattlePlayer defenderSide, BattleResultsDelegate onResults)
        {
            _absentDefender = defender;
            defender.Battle = this;
            Start(attacker, attackerSide, defenderSide, onResults);
        }

        private void OnFinished()
        {
            Finished = true;
            BattleResults results = Simulator.BattleController.GetBattleResults();
            if (_absentDefender != null)
            {
                Type.ApplyBattleResults(_absentDefender.Public.Id, _absentDefender.Profile, results, false);
                _absentDefender.Battle = null;
            }
            _server.AddToBattleLog(this, results);
            foreach (Player absent in _humans.Where(IsAway).ToList())
                ApplyResults(absent, false);
        }

        private bool IsAway(Player player)
        {
            return Simulator.BattleController.FindPlayer(player.Public.Id).PlayerNetworkState.PlayerState == BattleCmdNetworkState.State.Disconnected;
        }

        /// <summary>
        /// The player signed in again and asked for the battle: the AI lets go of the player's
        /// side (a raid's defender), and the simulator sends the battle again.
        /// </summary>
        public void Attach(Player player)
        {
            if (player == _absentDefender)
            {
                _absentDefender = null;
                _humans.Add(player);
            }
            CancellationTokenSource timer;
            if (_reconnectTimers.TryGetValue(player.Public.Id, out timer))
                timer.Cancel();
            Simulator.EnableAi(player.Public.Id, false);
        }

        /// <summary>
        /// The player's connection dropped: the other side is told, and the player withdraws by
        /// disconnect unless attached again within the battle type's reconnect timeout; a return ends
        /// the timer of the drop before it.
        /// </summary>
        public void OnDisconnected(Player player)
        {
            long id = player.Public.Id;
            if (Finished || !_humans.Contains(player))
                return;
            Simulator.OnBattleCmd(id, BattleCmdNetworkState.CreateDisconnectedState(id));
            var timer = _reconnectTimers[id] = new CancellationTokenSource();
            Task.Delay(Type.GetReconnectTimeout(id).Seconds * 1000, timer.Token).ContinueWith(t =>
            {
                lock (_server.SyncRoot)
                {
                    if (!timer.IsCancellationRequested && !Finished && IsAway(player))
                        Simulator.OnBattleCmd(id, new BattleCmdWithdrawBattle { PlayerId = id });
                }
            });
        }

        public void OnCommand(Player player, BattleCmdBase cmd)
        {
            Simulator.OnBattleCmd(player.Public.Id, cmd);
        }

        /// <summary>
        /// The results go into the server's copy of the profile as the client applies them to its
        /// own: the battle type's rules, then what the operation that started it does with them.
        /// A player away when the battle ends gets them as offline.
        /// </summary>
        public void ApplyResults(Player player, bool online = true)
        {
            if (!Finished)
                throw new Exception("the battle is not finished");
            BattleResults results = Simulator.BattleController.GetBattleResults();
            Type.ApplyBattleResults(player.Public.Id, player.Profile, results, online);
            BattleResultsDelegate onResults;
            if (_onResults.TryGetValue(player.Public.Id, out onResults) && onResults != null)
                onResults(results);
            player.Battle = null;
        }

        public void BroadcastBsonEvent(IOperation e, IEnumerable<long> playerIds)
        {
            foreach (long id in playerIds)
            {
                Player player = _humans.Find(p => p.Public.Id == id);
                if (player != null && player.Session != null)
                    player.Session.SendEvent(e);
            }
        }
    }
}

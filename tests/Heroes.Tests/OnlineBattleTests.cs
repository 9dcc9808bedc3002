/*
 * Runs two signed-in clients, a and b, against one Game and checks online PvP and training battles
 * end to end. Each client gets a BattleJobTests.Handler as its battle state handler. Play and
 * StartTraining pump both clients and run both handlers' frames together. After a battle, Apply
 * applies the client's results, syncs, and checks that the server's and client's battle state is
 * gone. The reconnect tests set CommonBalance.OnlineBattleReconnectTimeout, a shared static
 * setting, to one and three seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Heroes.Client.NetworkClient;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using Xunit;
using State = Heroes.Common.Operations.OnlineBattleStateEvent.enState;

namespace Heroes.Tests
{
    /// <summary>
    /// Two clients signed in to the server stand-in, matched by it through their OnlineBattleLogic,
    /// playing each other in one battle the stand-in runs, and applying its results.
    /// </summary>
    public class OnlineBattleTests : IDisposable
    {
        /// <summary>
        /// Owns the server and both clients; Dispose shuts it down after each test.
        /// </summary>
        private readonly Game _game = new Game();
        private readonly Game.Client _a;
        private readonly Game.Client _b;
        private readonly BattleJobTests.Handler _aHandler;
        private readonly BattleJobTests.Handler _bHandler;
        private readonly List<OnlineBattleStateEvent> _aStates = new List<OnlineBattleStateEvent>();
        private readonly List<OnlineBattleStateEvent> _bStates = new List<OnlineBattleStateEvent>();
        /// <summary>
        /// Players count last reported to b by the availability event; the bet test waits for it to
        /// be 1 once a is searching.
        /// </summary>
        private int _bHearsWaiting;
        /// <summary>
        /// Network states that a's copy of b's side reported, collected by OnEnemyState in the drop
        /// test.
        /// </summary>
        private readonly List<BattleCmdNetworkState.State> _enemyStates = new List<BattleCmdNetworkState.State>();

        public OnlineBattleTests()
        {
            _a = _game.SignIn("a");
            _b = _game.SignIn("b");
            _a.Connection.BattleStateHandler = _aHandler = new BattleJobTests.Handler(_a);
            _b.Connection.BattleStateHandler = _bHandler = new BattleJobTests.Handler(_b);
        }

        public void Dispose()
        {
            _game.Dispose();
        }

        private void OnAvailability(OnlineBattleAvailabilityEvent e)
        {
            _bHearsWaiting = e.PlayersCount;
        }

        private void OnEnemyState(BattleCmdNetworkState state)
        {
            _enemyStates.Add(state.PlayerState);
        }

        /// <summary>
        /// Public profile id, which Apply checks is also the battle's player id for that client.
        /// </summary>
        private long Id(Game.Client client)
        {
            return client.Connection.PublicProfile.Id;
        }

        /// <summary>
        /// Both clients' frames, until both battles are over.
        /// </summary>
        private void Play()
        {
            // The |= keeps a battle that ended on an earlier pass counted as over, and the
            // non-short-circuit & runs both handlers' frames on every pass, where && would skip
            // b's frame while a's battle is still going.
            bool aOver = false, bOver = false;
            Assert.True(_a.Pump(() => _b.Pump(() => true) && (aOver |= _aHandler.Frame()) & (bOver |= _bHandler.Frame())));
        }

        /// <summary>
        /// The Handler's move in an army setup (online and training battles): the first unit that fits an empty cell (the battle window sets a
        /// unit that fits when the turn runs out).
        /// </summary>
        internal static BattleCmdSetUnit SetUnit(BattleLogic logic)
        {
            var me = logic.MyPlayerLogic;
            // Pairs each empty cell (Hp 0), in cell order, with each available unit and takes the
            // first pair Fits accepts; First throws if no unit fits any empty cell.
            return (from cell in me.Cells where cell.Hp == 0
                    from unit in me.Player.AvailableUnits where Fits(logic.BattleController, cell, unit)
                    select new BattleCmdSetUnit { DestCell = cell.CellId, Unit = unit }).First();
        }

        private static bool Fits(BattleController controller, BattleCell cell, Unit unit)
        {
            try
            {
                // A misfit is reported by a thrown BattleLogicException, which becomes false; any
                // other exception passes through.
                controller.Grid.ValidateSetUnitInCell(cell, unit);
                return true;
            }
            catch (BattleLogicException)
            {
                return false;
            }
        }

        /// <summary>
        /// The client applies the battle's results as its results window does; the server applies
        /// the same to its copy.
        /// </summary>
        private BattleResults Apply(Game.Client client)
        {
            var logic = client.Connection.BattleLogic;
            // Results are read before ApplyBattleResults, since afterwards the connection's
            // BattleLogic must be null.
            var results = logic.BattleController.GetBattleResults();
            // The client's winner must match the one the server's simulator decided.
            Assert.Equal(client.OnServer.Battle.Simulator.BattleController.GetWinnerPlayerId(), results.WinnerPlayerId);
            Assert.Equal(Id(client), logic.MyPlayerLogic.Player.PlayerId);
            // The client's own army before the battle must not be empty.
            Assert.True(ArmyHelper.GetArmySize(results.FindByPlayerId(Id(client)).ArmyBefore) > 0);
            logic.ApplyBattleResults();
            client.Sync();
            Assert.Null(client.OnServer.Battle);
            Assert.Null(client.Connection.BattleLogic);
            return results;
        }

        [Fact]
        public void AnOnlineBattleBetweenTwoPlayersWithABet()
        {
            foreach (var client in new[] { _a, _b })
                client.Execute(new SetOnlineBattlesBetRequest { BetTier = 1 }, p => p.Profile.OnlineBattlesBetTier == 1);
            // Gold before the battle for each player id, the base the expected totals are built
            // on.
            var gold = new[] { _a, _b }.ToDictionary(Id, c => c.Connection.PrivateProfile.Items.GetItemCount(CurrencyItem.Gold));

            _b.Connection.OnlineBattleLogic.OnlineBattleAvailabilityEventReceived += OnAvailability;
            _a.Connection.OnlineBattleLogic.SearchOnlineBattle(_aStates.Add);
            // a's first state must arrive, and b must hear one player waiting, before b starts its
            // own search.
            Assert.True(_a.Pump(() => _aStates.Count == 1));
            Assert.True(_b.Pump(() => _bHearsWaiting == 1));
            _b.Connection.OnlineBattleLogic.SearchOnlineBattle(_bStates.Add);
            Play();

            Assert.Equal(new[] { State.SearchingForEnemy, State.EnemyFound, State.BattleApproved }, _aStates.Select(s => s.State));
            Assert.Equal(Id(_b), _aStates[1].Data.EnemyId);
            Assert.Equal(Id(_a), _bStates[1].Data.EnemyId);
            // A tier 1 bet, as b sees it, is 100 gold.
            Assert.Equal(100, _bStates[1].Data.Bet.Amount.GetItemCount(CurrencyItem.Gold));
            var type = _a.Connection.BattleLogic.BattleController.BattleType;
            var results = Apply(_a);
            Apply(_b);
            // a searched first, so a is the attacker.
            Assert.Equal(Id(_a), results.Attacker.PlayerId);
            foreach (var client in new[] { _a, _b })
            {
                long id = Id(client);
                // Expected gold = gold before + the battle type's item change + its league bonus,
                // which must agree on both client and server.
                int expected = gold[id] + type.GetItemsChange(id, results).GetItemCount(CurrencyItem.Gold) + type.GetLeagueBonus(id, results).GetItemCount(CurrencyItem.Gold);
                Assert.Equal(expected, client.Connection.PrivateProfile.Items.GetItemCount(CurrencyItem.Gold));
                Assert.Equal(expected, client.OnServer.Profile.Items.GetItemCount(CurrencyItem.Gold));
                Assert.Equal(1, client.OnServer.Profile.Counters.OnlinePvpCount);
                Assert.Equal(1, client.Connection.PrivateProfile.Counters.OnlinePvpCount);
                // Only the winner's won-battles count rises to 1.
                Assert.Equal(id == results.WinnerPlayerId ? 1 : 0, client.OnServer.Profile.Counters.OnlinePvpWonCount);
                Assert.Equal(type.GetArenaScore(id, results), client.OnServer.ArenaScore);
            }
        }

        [Fact]
        public void ATrainingBattleWithTheWaitingPlayer()
        {
            // With a not yet waiting, b's targeted search must end in Error as its second state;
            // the states are cleared before the real attempt.
            _b.Connection.OnlineBattleLogic.TrainingSearchForEnemyWithId(Id(_a), _bStates.Add);
            Assert.True(_b.Pump(() => _bStates.Count == 2));
            Assert.Equal(State.Error, _bStates[1].State);
            _bStates.Clear();

            // a waits first, and b then searches for a by id.
            _a.Connection.OnlineBattleLogic.TrainingWaitForEnemy(_aStates.Add);
            Assert.True(_a.Pump(() => _aStates.Count == 1));
            _b.Connection.OnlineBattleLogic.TrainingSearchForEnemyWithId(Id(_a), _bStates.Add);
            Play();

            Assert.Equal(new[] { State.SearchingForEnemy, State.EnemyFound, State.BattleApproved }, _bStates.Select(s => s.State));
            Assert.Equal(Id(_a), _bStates[1].Data.EnemyId);
            Apply(_a);
            Apply(_b);
            foreach (var client in new[] { _a, _b })
            {
                Assert.Equal(1, client.OnServer.Profile.Counters.TrainingBattleCount);
                Assert.Equal(1, client.Connection.PrivateProfile.Counters.TrainingBattleCount);
                // After the training battle, hero experience must match between client and server.
                Assert.Equal(client.Connection.PrivateProfile.Hero.Exp, client.OnServer.Profile.Hero.Exp);
            }
        }

        /// <summary>
        /// A training battle whose both battle windows are made in their frames and report the
        /// battle loaded; a's copy of b's side.
        /// </summary>
        private PlayerLogic StartTraining()
        {
            _a.Connection.OnlineBattleLogic.TrainingWaitForEnemy(_aStates.Add);
            Assert.True(_a.Pump(() => _aStates.Count == 1));
            _b.Connection.OnlineBattleLogic.TrainingSearchForEnemyWithId(Id(_a), _bStates.Add);
            // Pumps a, and inside it b, running both handlers' frames until both report Ready,
            // with the battle loaded on both sides.
            Assert.True(_a.Pump(() => { _b.Pump(() => true); _aHandler.Frame(); _bHandler.Frame(); return _aHandler.Ready && _bHandler.Ready; }));
            // a's PlayerLogic for b, whose state and network events the drop tests watch.
            return _a.Connection.BattleLogic.BattleController.FindPlayer(Id(_b));
        }

        /// <summary>
        /// One side drops: the other is told (the state that opens the battle window's
        /// EnemyDisconnectedWindow), and once the reconnect timeout (a second here) is over the
        /// dropped side has withdrawn by disconnect and gets the results offline.
        /// </summary>
        [Fact]
        public void AnEnemyWhoDropsWithdrawsAfterTheReconnectTimeout()
        {
            // One second, so the timeout ends within the test; each reconnect test sets its own
            // value.
            Heroes.Common.Balance.Balance.CommonBalance.OnlineBattleReconnectTimeout = Heroes.Common.NetworkFramework.Time.FromSeconds(1);
            var enemy = StartTraining();
            enemy.PlayerNetworkStateEvent += OnEnemyState;
            _b.Connection.Disconnect();

            // a is pumped with its handler's frames until a frame reports the battle over.
            Assert.True(_a.Pump(_aHandler.Frame));
            Assert.Contains(BattleCmdNetworkState.State.Disconnected, _enemyStates);
            Assert.Equal(GameState.WithdrawByDisconnect, enemy.State);
            // a must win, and b's server-side battle must already be closed and counted, without b
            // reconnecting.
            Assert.Equal(Id(_a), Apply(_a).WinnerPlayerId);
            Assert.Null(_b.OnServer.Battle);
            Assert.Equal(1, _b.OnServer.Profile.Counters.TrainingBattleCount);
        }

        /// <summary>
        /// A side that drops, signs in, attaches and drops again withdraws a whole reconnect
        /// timeout (three seconds here) after its second drop: its return ended the first drop's timer.
        /// </summary>
        [Fact]
        public void AnEnemyWhoReturnsAndDropsAgainHasTheWholeTimeout()
        {
            // Three seconds, so the 1.5 s spent back in the battle leaves the first drop's
            // deadline at most 1.5 s after the second drop.
            Heroes.Common.Balance.Balance.CommonBalance.OnlineBattleReconnectTimeout = Heroes.Common.NetworkFramework.Time.FromSeconds(3);
            var enemy = StartTraining();
            _b.Connection.Disconnect();
            var firstDrop = Stopwatch.StartNew();
            // Waits until the server has dropped b's session, read under the server's SyncRoot
            // lock.
            Assert.True(_a.Pump(() => { lock (_game.Server.SyncRoot) return _b.OnServer.Session == null; }));

            // A fresh client signs in as b and attaches to the running battle.
            var again = new Game.Client(_game, "b");
            Assert.True(again.Pump(() => again.Connection.GetState() == NetworkConnectionState.Connected));
            var handler = new BattleJobTests.Handler(again);
            again.Connection.BattleStateHandler = handler;
            again.Connection.AttachToActiveBattleAtStart();
            Assert.True(again.Pump(() => handler.Ready));
            // Keeps b attached until more than 1.5 s have passed since the first drop.
            Assert.True(_a.Pump(() => { _aHandler.Frame(); return firstDrop.ElapsedMilliseconds > 1500; }));
            again.Connection.Disconnect();
            var secondDrop = Stopwatch.StartNew();

            Assert.True(_a.Pump(() => { _aHandler.Frame(); return enemy.State == GameState.WithdrawByDisconnect; }));
            // The withdrawal must come at least about three seconds after the second drop (2900 ms
            // leaves room for timer slack), not at the first drop's deadline.
            Assert.True(secondDrop.ElapsedMilliseconds > 2900);
        }
    }
}

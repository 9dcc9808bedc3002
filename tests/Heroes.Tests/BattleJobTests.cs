/*
 * Runs the client's battle flows end to end against the server of a Game created for each test.
 * Each test signs in through Game, starts a battle with a NetworkConnection call or a shared
 * operation, and calls Client.Pump while a Handler plays the player's side. The connection calls
 * the Handler's prepare, ready and failed callbacks, which set its flags. Frame then reports
 * loading, steps the battle controller and sends at most one command per turn. Fight applies the
 * results and calls Sync, after which the client's copy of the profile is compared with the
 * server's copy through OnServer.
 */
using System;
using System.Linq;
using Heroes.Client.NetworkClient;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using Heroes.GameServer;
using Xunit;

namespace Heroes.Tests
{
    /// <summary>
    /// The battle jobs, from sign-in through NetworkConnection and the battle-state handler the
    /// client registers, against the server stand-in's BattleSimulator.
    /// </summary>
    public class BattleJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets a fresh Game,
        /// which Dispose tears down.
        /// </summary>
        private readonly Game _game = new Game();
        private readonly Game.Client _me;
        private readonly Handler _handler;

        /// <summary>
        /// What the client's battle window does: reports the battle loaded, and plays the player's
        /// turns (a hold first, then the moves the project's AI suggests, as on a turn timeout).
        /// </summary>
        internal class Handler : IBattleStateHandler
        {
            private readonly Game.Client _client;
            /// <summary>
            /// Set only by OnReadyToStartBattle; until it is true, Frame sends nothing.
            /// </summary>
            public bool Ready;
            public bool Failed;
            /// <summary>
            /// Held and Cast make the hold and the spell happen at most once per battle; a test can
            /// set Cast beforehand to skip the spell.
            /// </summary>
            public bool Held;
            public bool Cast;
            public bool Withdraw;
            /// <summary>
            /// When null, the withdraw command is sent with no price and nothing is spent.
            /// </summary>
            public ItemStorage WithdrawPrice;

            public Handler(Game.Client client)
            {
                _client = client;
            }

            /// <summary>
            /// Set when the battle is prepared and cleared once Loaded has reported progress, so
            /// progress is reported only once per battle.
            /// </summary>
            private bool _loading;

            /// <summary>
            /// The battle window is built in a later frame, after the operation that started the
            /// battle has gone to the server.
            /// </summary>
            public void OnPrepareToBattle()
            {
                _loading = true;
            }

            /// <summary>
            /// The battle window is made and reports the battle loaded (BattleStateHandler).
            /// </summary>
            private void Loaded()
            {
                _loading = false;
                _client.Connection.BattleLogic.ReportLoadingProgress(1.0m);
            }

            public void OnReadyToStartBattle()
            {
                Ready = true;
            }

            public void OnFailedToStartBattle()
            {
                Failed = true;
            }

            /// <summary>
            /// One frame of the battle; true once it is over.
            /// </summary>
            public bool Frame()
            {
                var logic = _client.Connection.BattleLogic;
                // BattleLogic can still be null in the frame after OnPrepareToBattle, so the
                // report waits until the logic exists.
                if (_loading && logic != null)
                    Loaded();
                if (!Ready || logic == null)
                    return false;
                var controller = logic.BattleController;
                // Events are drained only while the controller is not busy, and the logic then
                // runs every frame.
                if (!controller.IsInProcessing)
                    logic.ProcessEvents();
                logic.ProcessLogic();
                // A command goes out only on this player's turn, with the controller working, idle
                // and no events pending, so each turn gets exactly one command. The order is: army
                // choice, withdraw, one hold if the grid allows it, one fireball, then the AI's
                // move.
                if (!controller.IsInProcessing && controller.State == BattleControllerState.WORKING && controller.ActivePlayer == logic.MyPlayerLogic && !logic.HasPendingEvents)
                {
                    if (controller.NeedChooseArmy)
                        logic.ExecuteCmd(OnlineBattleTests.SetUnit(logic));
                    else if (Withdraw)
                    {
                        // The paid button spends the price on the client's copy and sends it along.
                        if (WithdrawPrice != null)
                            _client.Connection.PrivateProfile.Spend(string.Empty, WithdrawPrice);
                        logic.ExecuteCmd(new BattleCmdWithdrawBattle { PlayerId = logic.MyPlayerLogic.Player.PlayerId, PaidPrice = WithdrawPrice });
                    }
                    else if (!Held && controller.Grid.CanHoldTurn())
                    {
                        Held = true;
                        logic.ExecuteCmd(new BattleCmdHoldTurn());
                    }
                    else if (!Cast && logic.MyPlayerLogic.SpellPoints > 0)
                    {
                        Cast = true;
                        var enemy = controller.Players.First(p => p != logic.MyPlayerLogic);
                        // The fireball targets the first enemy cell that still has HP and holds a
                        // unit of type Unit; First throws if there is no such cell.
                        logic.ExecuteCmd(new BattleCmdSpellCast { Spell = new Unit("fireball_1"), DestPlayerId = enemy.Player.PlayerId, DestCell = enemy.Cells.First(c => c.Hp > 0 && c.Unit.BalanceData.UnitType == UnitType.Unit).CellId });
                    }
                    else
                    {
                        // A new generator seeded with 1 is built for each move.
                        logic.ExecuteCmd(new AiController(logic.MyPlayerLogic.Player, controller, new MathLib.Random(1)).Think(false, true, 1, int.MaxValue, 0));
                    }
                }
                // Returning true on FINISHED ends the Pump loops that call Frame.
                return controller.State == BattleControllerState.FINISHED;
            }
        }

        /// <summary>
        /// The handler is installed before any battle starts, so the connection's start callbacks
        /// reach it.
        /// </summary>
        public BattleJobTests()
        {
            _me = _game.SignIn("me");
            _handler = new Handler(_me);
            _me.Connection.BattleStateHandler = _handler;
        }

        public void Dispose()
        {
            _game.Dispose();
        }

        /// <summary>
        /// The client's copy of the profile; the tests compare it with _me.OnServer.Profile after
        /// Sync.
        /// </summary>
        private PrivateProfile Mine
        {
            get { return _me.Connection.PrivateProfile; }
        }

        [Fact]
        public void AttackAPveMapPointAndApplyTheResults()
        {
            var zone = PveZone();
            var state = Mine.PveMapsStates.GetPveMapState(0);
            // The first point whose state is Available; First throws if the map has none.
            int point = state.BalanceData.Data.First(p => state.GetPointState(p.GetId()) == PointState.Available).GetId();
            BattleResults? finished = null;

            _me.Connection.StartPveMapBattle(zone.NetId, point, results => finished = results);
            // Pump runs frames until the battle is FINISHED.
            Assert.True(_me.Pump(_handler.Frame));
            Assert.True(_handler.Held);
            Assert.True(_handler.Cast);
            // The results are read from the client's controller before ApplyBattleResults.
            var battle = _me.Connection.BattleLogic.BattleController.GetBattleResults();
            Assert.Contains(battle.Attacker.SpellsUsageStatistics, s => s.Key.Edid == "fireball_1");
            Assert.Equal(_me.Connection.PublicProfile.Id, battle.Attacker.PlayerId);
            Assert.Equal(_me.OnServer.Battle.Simulator.BattleController.GetWinnerPlayerId(), battle.WinnerPlayerId);

            int exp = Mine.Hero.Exp;
            // Applying the results invokes the callback passed to StartPveMapBattle, which the
            // next assert checks; Sync then lets the server's battle, experience and gold be
            // compared.
            _me.Connection.BattleLogic.ApplyBattleResults();
            Assert.NotNull(finished);
            _me.Sync();
            Assert.Null(_me.OnServer.Battle);
            Assert.Equal(Mine.Hero.Exp, _me.OnServer.Profile.Hero.Exp);
            Assert.Equal(Mine.Items.GetItemCount(CurrencyItem.Gold), _me.OnServer.Profile.Items.GetItemCount(CurrencyItem.Gold));
            // Who wins depends on how the battle plays out, so point completion is checked only
            // after a win, on both copies.
            if (battle.WinnerPlayerId == battle.Attacker.PlayerId)
            {
                Assert.Equal(PointState.Completed, state.GetPointState(point));
                Assert.Equal(PointState.Completed, _me.OnServer.Profile.PveMapsStates.GetPveMapState(0).GetPointState(point));
            }
        }

        private Heroes.Common.NetworkFramework.NetworkObject PveZone()
        {
            // The first object on the territory map that has a Zone; its NetId is the zone that
            // StartPveMapBattle takes.
            return Mine.MapManager.TerritoryMap.NetManager.NetObjects.First(o => o.GetComponent<Zone>() != null);
        }

        /// <summary>
        /// Plays the battle the client is in to its end, and applies the results as the results
        /// window does when it closes.
        /// </summary>
        private BattleResults Fight(Game.Client client = null, Handler handler = null)
        {
            // With no arguments, the test's own client and handler are used; the results are read
            // before they are applied and synced.
            client = client ?? _me;
            Assert.True(client.Pump((handler ?? _handler).Frame));
            var results = client.Connection.BattleLogic.BattleController.GetBattleResults();
            client.Connection.BattleLogic.ApplyBattleResults();
            client.Sync();
            return results;
        }

        private static int Count(PrivateProfile profile, CurrencyItem item)
        {
            return profile.Items.GetItemCount(item);
        }

        /// <summary>
        /// The squad window's instant hire, for premium.
        /// </summary>
        private void HireASwordsman()
        {
            var camp = Mine.GetArmyComponent<RaidArmyComponent>();
            // The clone is edited, not the raid component's own container, and the whole new army
            // goes in the request with Instant set.
            var army = (ArmySquad)camp.ArmyContainer.Clone();
            army.SetCellData(6, new BuildQueueElem { Item = new Unit("swordsman_1"), Count = 1 });
            _me.Connection.Protocol.ExecuteSharedOperation(new HireArmyRequest { ArmyComponent = camp.NetObject.NetId, NewArmy = army, Instant = true });
        }

        [Fact]
        public void TakeAMapObjectByWinningAgainstItsArmy()
        {
            HireASwordsman();
            var village = Mine.MapManager.TerritoryMap.NetManager.NetObjects.Single(o => o.GetComponent<PredefinedArmyComponent>() != null);
            _me.Connection.Protocol.ExecuteSharedOperation(new TakeMapObjectRequest { Id = village.NetId });
            // The battle can go either way, so the asserts below only require ownership, quest
            // state and unit counts to agree with the result on both copies.
            var battle = Fight();
            bool won = battle.WinnerPlayerId == battle.Attacker.PlayerId;
            Assert.Equal(won, village.GetComponent<OwnerComponent>().IsMine);
            // The quest state reaches the client later, so Pump waits until it is Finished exactly
            // when the battle was won.
            Assert.True(_me.Pump(() => won == (Balance.QuestBalance.GetData("tutorial_conquer_archers").GetState(_me.Connection.QuestExecutionContext) == Heroes.Common.Balance.Quests.QuestState.Finished)));
            Assert.Equal(won, _me.OnServer.Profile.MapManager.TerritoryMap.NetManager.NetObjects.Single(o => o.GetComponent<PredefinedArmyComponent>() != null).GetComponent<OwnerComponent>().IsMine);
            Assert.Equal(Mine.GetArmy<RaidArmyComponent>().GetUnitsCount(), _me.OnServer.Profile.GetArmy<RaidArmyComponent>().GetUnitsCount());
        }

        private readonly System.Collections.Generic.List<int> _sequenceChanges = new System.Collections.Generic.List<int>();

        private void OnSequenceChanged(int level)
        {
            // Records each level passed to BattleSequenceChanged, so the test can count how often
            // the event fired.
            _sequenceChanges.Add(level);
        }

        [Fact]
        public void FightTheBattlesOfASequence()
        {
            var beacon = Mine.MapManager.CastleMap.NetManager.NetObjects.Single(o => o.GetComponent<BattleSequenceComponent>() != null);
            var sequence = beacon.GetComponent<BattleSequenceComponent>();
            sequence.BattleSequenceChanged += OnSequenceChanged;
            HireASwordsman();
            int gold = Mine.Items.GetItemCount(CurrencyItem.Gold);
            BattleResults battle;
            int fought = 0;
            // Each pass fights level 0 of the sequence. The loop stops after a loss, or when
            // CurrentBattleId is back to 0 after a win.
            do
            {
                fought++;
                // the battle window's attack button
                _me.Connection.Protocol.ExecuteSharedOperation(new StartBattleRequest { Id = beacon.NetId, Level = 0 });
                battle = Fight();
                // The expected gold adds each battle's reward loot, starting from the amount
                // before the first battle.
                gold += battle.RewardLoot.GetItemCount(CurrencyItem.Gold);
                var onServer = _me.OnServer.Profile.GetArmyComponent<BattleSequenceComponent>();
                Assert.Equal(sequence.CurrentBattleId, onServer.CurrentBattleId);
                Assert.Equal(sequence.GetBattleState(0, 0).IsCompleted, onServer.GetBattleState(0, 0).IsCompleted);
            }
            while (battle.WinnerPlayerId == battle.Attacker.PlayerId && sequence.CurrentBattleId != 0);

            // One change event with level 0 for each battle fought.
            Assert.Equal(Enumerable.Repeat(0, fought), _sequenceChanges);
            Assert.Equal(gold, Mine.Items.GetItemCount(CurrencyItem.Gold));
            Assert.Equal(gold, _me.OnServer.Profile.Items.GetItemCount(CurrencyItem.Gold));
            if (battle.WinnerPlayerId == battle.Attacker.PlayerId)
            {
                // the last battle won: the sequence is over and the army is back in the raid slot
                Assert.Equal(2, fought);
                Assert.True(sequence.GetBattleState(0, 1).IsCompleted);
                Assert.Null(sequence.StoredArmy);
                Assert.False(Mine.GetArmy<RaidArmyComponent>().IsEmpty());
            }
            else
                Assert.Equal(ArmyHelper.GetAvailableUnitsForBattle(battle.Attacker.ArmyAfter), ArmyHelper.GetAvailableUnitsForBattle(sequence.StoredArmy));
        }

        [Fact]
        public void WithdrawFromABattle()
        {
            var state = Mine.PveMapsStates.GetPveMapState(0);
            int point = state.BalanceData.Data.First(p => state.GetPointState(p.GetId()) == PointState.Available).GetId();
            // Withdraw without a price: the AI is the winner, the point stays Available and the
            // raid army on the server is empty.
            _handler.Withdraw = true;
            _me.Connection.StartPveMapBattle(PveZone().NetId, point, results => { });

            var battle = Fight();
            Assert.Equal(ServerBattle.AiPlayerId, battle.WinnerPlayerId);
            Assert.Equal(PointState.Available, state.GetPointState(point));
            Assert.True(_me.OnServer.Profile.GetArmy<RaidArmyComponent>().IsEmpty());
        }

        [Fact]
        public void PayToWithdrawFromABattle()
        {
            var state = Mine.PveMapsStates.GetPveMapState(0);
            int point = state.BalanceData.Data.First(p => state.GetPointState(p.GetId()) == PointState.Available).GetId();
            int premium = Count(Mine, CurrencyItem.Premium);
            _handler.Withdraw = true;
            _handler.WithdrawPrice = Balance.CommonBalance.GetBattleWithdrawPrice(Mine);
            _me.Connection.StartPveMapBattle(PveZone().NetId, point, results => { });

            Fight();
            // The test expects a withdraw price of 10 premium. The handler spends it on the
            // client's copy, and the server's count must match.
            Assert.Equal(premium - 10, Count(Mine, CurrencyItem.Premium));
            Assert.Equal(Count(Mine, CurrencyItem.Premium), Count(_me.OnServer.Profile, CurrencyItem.Premium));
        }

        [Fact]
        public void FindScoutAndRaidAnotherPlayer()
        {
            // "online" stays signed in while "other" signs out, and the search is expected to find
            // "other".
            _game.SignIn("online");
            var other = _game.SignIn("other");
            SignOut(other);
            int gold = Mine.Items.GetItemCount(CurrencyItem.Gold);
            _me.Connection.SwitchToEnemyMapMode(0);
            Assert.True(_me.Pump(() => !_me.Connection.EnemySearchInProgress));
            Assert.Equal(other.Connection.PublicProfile.Id, _me.Connection.EnemyRaid.UserId);
            Assert.True(_me.Connection.EnemyRaid.ArmyOverview.GetUnitsCount() > 0);

            bool scouted = false;
            _me.Connection.ScoutEnemyRaid(() => scouted = true);
            Assert.True(_me.Pump(() => scouted));
            Assert.True(_me.Connection.EnemyRaid.IsScouted);
            // Scouting is expected to cost 30 gold on the server's copy.
            Assert.Equal(gold - 30, _me.OnServer.Profile.Items.GetItemCount(CurrencyItem.Gold));

            bool finished = false;
            _me.Connection.StartEnemyRaid(() => finished = true);
            var battle = Fight();
            Assert.True(finished);
            Assert.Equal(other.Connection.PublicProfile.Id, battle.Defender.PlayerId);
            Assert.Equal(1, Mine.Counters.RaidCount);
            Assert.Equal(1, _me.OnServer.Profile.Counters.RaidCount);
            Assert.Equal(1, other.OnServer.Profile.Counters.DefenceCount);
        }

        private void SignOut(Game.Client client)
        {
            client.Connection.Disconnect();
            // The session is read while holding the server's SyncRoot; Pump runs on _me until the
            // server has dropped the session.
            Assert.True(_me.Pump(() => { lock (_game.Server.SyncRoot) return client.OnServer.Session == null; }));
        }

        [Fact]
        public void RejoinABattleAfterTheConnectionDropped()
        {
            var state = Mine.PveMapsStates.GetPveMapState(0);
            int point = state.BalanceData.Data.First(p => state.GetPointState(p.GetId()) == PointState.Available).GetId();
            _me.Connection.StartPveMapBattle(PveZone().NetId, point, results => { });
            // Stops after the first hold, or at the end of the battle, so the battle is still
            // under way when the connection drops.
            Assert.True(_me.Pump(() => _handler.Frame() || _handler.Held));
            _me.Sync();
            SignOut(_me);

            // Signing in again: the battle instead of the profile, until the player attaches to it.
            var again = new Game.Client(_game, "me");
            // A new Client for the same user; once connected, it is told about the unfinished
            // PveBattle instead of loading straight into the profile.
            Assert.True(again.Pump(() => again.Connection.GetState() == NetworkConnectionState.Connected));
            Assert.True(again.Connection.IsUnderAttack);
            Assert.IsType<PveBattle>(again.Connection.ActiveBattleAtStart);
            var handler = new Handler(again);
            again.Connection.BattleStateHandler = handler;
            again.Connection.AttachToActiveBattleAtStart();
            Assert.True(again.Pump(() => handler.Ready));
            var server = again.OnServer.Battle.Simulator.BattleController;
            // After attaching, the client's log must match the server's move number, which is
            // above 0 because the hold was made before the drop.
            Assert.Equal(server.Log.CurrentMoveNumber, again.Connection.BattleLogic.BattleController.Log.CurrentMoveNumber);
            Assert.True(server.Log.CurrentMoveNumber > 0);

            Assert.True(again.Pump(handler.Frame));
            Assert.True(again.Connection.IsReady);
            again.Connection.BattleLogic.ApplyBattleResults();
            again.Sync();
            Assert.Null(again.OnServer.Battle);
            Assert.Equal(again.Connection.PrivateProfile.Hero.Exp, again.OnServer.Profile.Hero.Exp);
        }

        [Fact]
        public void ARaidedPlayerWhoSignsInDuringTheRaidDefends()
        {
            var other = _game.SignIn("other");
            SignOut(other);
            _me.Connection.SwitchToEnemyMapMode(0);
            Assert.True(_me.Pump(() => !_me.Connection.EnemySearchInProgress));
            _me.Connection.StartEnemyRaid(() => { });
            Assert.True(_me.Pump(() => _handler.Frame() || _handler.Held));

            var defender = new Game.Client(_game, "other");
            Assert.True(defender.Pump(() => defender.Connection.GetState() == NetworkConnectionState.Connected));
            var raid = Assert.IsType<RaidBattle>(defender.Connection.ActiveBattleAtStart);
            Assert.Equal(defender.Connection.PublicProfile.Id, raid.EnemyRaidResponse.UserId);
            var handler = new Handler(defender) { Cast = true }; // a raid's defender casts no spells
            defender.Connection.BattleStateHandler = handler;
            defender.Connection.AttachToActiveBattleAtStart();
            bool mine = false, theirs = false;
            // Each outer step pumps the defender once and runs a frame for both handlers. |= keeps
            // each flag true once its battle is over, and the non-short-circuit & makes both
            // Frames run every step.
            Assert.True(_me.Pump(() => defender.Pump(() => true) && (mine |= _handler.Frame()) & (theirs |= handler.Frame())));

            Assert.Equal(defender.Connection.PublicProfile.Id, defender.Connection.BattleLogic.MyPlayerLogic.Player.PlayerId);
            defender.Connection.BattleLogic.ApplyBattleResults();
            defender.Sync();
            Assert.Null(defender.OnServer.Battle);
            Assert.Equal(1, defender.Connection.PrivateProfile.Counters.DefenceCount);
            Assert.Equal(1, defender.OnServer.Profile.Counters.DefenceCount);
        }

        [Fact]
        public void TheNextSearchAfterAnEnemyFoundIsPaid()
        {
            int gold = Count(Mine, CurrencyItem.Gold);
            _me.Connection.SwitchToEnemyMapMode(0);
            Assert.True(_me.Pump(() => !_me.Connection.EnemySearchInProgress));
            // The raid window's "Next".
            _me.Connection.SwitchToEnemyMapMode(0);
            Assert.True(_me.Pump(() => !_me.Connection.EnemySearchInProgress));
            Assert.NotNull(_me.Connection.EnemyRaid);
            // The first search is expected to be free and the second to cost 40 gold, on both
            // copies.
            Assert.Equal(gold - 40, Count(Mine, CurrencyItem.Gold));
            Assert.Equal(Count(Mine, CurrencyItem.Gold), Count(_me.OnServer.Profile, CurrencyItem.Gold));
        }

        /// <summary>
        /// Raided while away, the player takes revenge from the battle log's defence list.
        /// </summary>
        [Fact]
        public void RevengeARaid()
        {
            var me = _me.OnServer;
            // "me" goes offline first, so the raid by "other" finds that profile, as the check on
            // UserId expects.
            _me.Connection.Disconnect();
            Assert.True(_me.Pump(() => me.Session == null));
            var other = _game.SignIn("other");
            var raider = new Handler(other);
            other.Connection.BattleStateHandler = raider;
            other.Connection.SwitchToEnemyMapMode(0);
            Assert.True(other.Pump(() => !other.Connection.EnemySearchInProgress));
            Assert.Equal(me.Public.Id, other.Connection.EnemyRaid.UserId);
            other.Connection.StartEnemyRaid(() => { });
            Fight(other, raider);

            var again = _game.SignIn("me");
            var handler = new Handler(again);
            again.Connection.BattleStateHandler = handler;
            System.Collections.Generic.List<BattleLogEntry> log = null;
            again.Connection.CommonLogic.RequestBattleLogs(BattleLogListRequest.ListType.Defence, 0, 10, list => log = list);
            Assert.True(again.Pump(() => log != null));
            var entry = Assert.Single(log);
            Assert.False(entry.IsRevenged);
            // The revenge button, as GameModeSwitcher runs it: one search, then the raid.
            again.Connection.SwitchToEnemyMapMode(entry.Id);
            Assert.True(again.Pump(() => !again.Connection.EnemySearchInProgress));
            Assert.True(again.Connection.EnemyRaid.IsRevenge);
            Assert.Equal(other.Connection.PublicProfile.Id, again.Connection.EnemyRaid.UserId);
            again.Connection.StartEnemyRaid(() => { });
            var battle = Fight(again, handler);
            Assert.Equal(other.Connection.PublicProfile.Id, battle.Defender.PlayerId);
            Assert.Equal(1, again.Connection.PrivateProfile.Counters.RaidCount);
            Assert.Equal(1, me.Profile.Counters.RaidCount);
            Assert.Equal(Count(again.Connection.PrivateProfile, CurrencyItem.Gold), Count(me.Profile, CurrencyItem.Gold));

            log = null;
            again.Connection.CommonLogic.RequestBattleLogs(BattleLogListRequest.ListType.Defence, 0, 10, list => log = list);
            Assert.True(again.Pump(() => log != null));
            // The same defence entry is now marked as revenged.
            Assert.True(Assert.Single(log).IsRevenged);
        }

        [Fact]
        public void GiveUpARaid()
        {
            _me.Connection.SwitchToEnemyMapMode(0);
            Assert.True(_me.Pump(() => !_me.Connection.EnemySearchInProgress));
            Assert.NotNull(_me.Connection.EnemyRaid);

            bool back = false;
            // Leaving the enemy map clears the found raid on both sides and resets the server's
            // search attempt count to 0.
            _me.Connection.SwitchToMyMapMode(() => back = true);
            Assert.True(_me.Pump(() => back));
            Assert.Null(_me.Connection.EnemyRaid);
            Assert.Null(_me.OnServer.FoundRaid);
            Assert.Equal(0, _me.OnServer.EnemyRaidSearchAttempts);
        }

        [Fact]
        public void TheBattleLogListsABattleAndItsReplayPlaysTheSameEnd()
        {
            var state = Mine.PveMapsStates.GetPveMapState(0);
            int point = state.BalanceData.Data.First(p => state.GetPointState(p.GetId()) == PointState.Available).GetId();
            _me.Connection.StartPveMapBattle(PveZone().NetId, point, results => { });
            var battle = Fight();

            System.Collections.Generic.List<BattleLogEntry> log = null;
            _me.Connection.CommonLogic.RequestBattleLogs(BattleLogListRequest.ListType.Attack, 0, 10, list => log = list);
            Assert.True(_me.Pump(() => log != null));
            var entry = Assert.Single(log);
            Assert.Equal(battle.WinnerPlayerId, entry.WinningPlayerId);

            BattleLogDataResponse data = null;
            _me.Connection.Protocol.SendBsonOperation(new BattleLogDataRequest { BattleId = entry.Id }, response => data = response.Extract<BattleLogDataResponse>());
            Assert.True(_me.Pump(() => data != null));
            _me.Connection.StartBattleReplay(data.LogEntry, data.LogData);
            var logic = _me.Connection.BattleLogic;
            var replay = logic.BattleController;
            // The replay window's frames.
            Assert.True(_me.Pump(() =>
            {
                if (!replay.IsInProcessing)
                    logic.ProcessEvents();
                logic.ProcessLogic();
                return replay.State == BattleControllerState.FINISHED;
            }));
            Assert.Equal(battle.WinnerPlayerId, replay.GetWinnerPlayerId());
        }

        [Fact]
        public void AReplaySharedInTheGlobalChatReachesAnotherPlayerThere()
        {
            var other = _game.SignIn("other");
            ChatRoom global = null;
            // the chat window joins the global room
            other.Connection.ChatLogic.JoinChatRoom("Global", room => global = room);
            Assert.True(other.Pump(() => global != null));

            var state = Mine.PveMapsStates.GetPveMapState(0);
            _me.Connection.StartPveMapBattle(PveZone().NetId, state.BalanceData.Data.First(p => state.GetPointState(p.GetId()) == PointState.Available).GetId(), results => { });
            var battle = Fight();
            System.Collections.Generic.List<BattleLogEntry> log = null;
            _me.Connection.CommonLogic.RequestBattleLogs(BattleLogListRequest.ListType.Attack, 0, 10, list => log = list);
            Assert.True(_me.Pump(() => log != null));

            // the battle log's share button, then the replay button of the message
            _me.Connection.Protocol.SendBsonOperation(new ShareBattleReplayRequest { ChatRoomId = "Global", ReplayId = log[0].Id, Text = "look" }, response => response.Extract());
            Assert.True(other.Pump(() => global.Messages.Count == 1));
            BattleLogDataResponse data = null;
            other.Connection.Protocol.SendBsonOperation(new BattleLogDataRequest { BattleId = global.Messages[0].Data.BattleReplayId }, response => data = response.Extract<BattleLogDataResponse>());
            Assert.True(other.Pump(() => data != null));
            Assert.Equal(battle.WinnerPlayerId, data.LogEntry.WinningPlayerId);
        }

        [Fact]
        public void ALockedPointCannotBeAttacked()
        {
            var state = Mine.PveMapsStates.GetPveMapState(0);
            // The first point that is NotAvailable. The start call is expected to throw at once,
            // leaving no battle logic on the client and no battle on the server.
            int point = state.BalanceData.Data.First(p => state.GetPointState(p.GetId()) == PointState.NotAvailable).GetId();
            Assert.Throws<Exception>(() => _me.Connection.StartPveMapBattle(PveZone().NetId, point, results => { }));
            Assert.Null(_me.Connection.BattleLogic);
            Assert.Null(_me.OnServer.Battle);
        }
    }
}

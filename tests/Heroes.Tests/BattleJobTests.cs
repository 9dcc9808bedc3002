using System;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using Xunit;

namespace Heroes.Tests
{
    /// <summary>
    /// The battle jobs, from sign-in through NetworkConnection and the battle-state handler the
    /// client registers, against the server stand-in's BattleSimulator.
    /// </summary>
    public class BattleJobTests : IDisposable
    {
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
            public bool Ready;
            public bool Failed;
            public bool Held;

            public Handler(Game.Client client)
            {
                _client = client;
            }

            public void OnPrepareToBattle()
            {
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
                if (!Ready || logic == null)
                    return false;
                var controller = logic.BattleController;
                if (!controller.IsInProcessing)
                    logic.ProcessEvents();
                logic.ProcessLogic();
                if (!controller.IsInProcessing && controller.State == BattleControllerState.WORKING && controller.ActivePlayer == logic.MyPlayerLogic && !logic.HasPendingEvents)
                {
                    if (controller.NeedChooseArmy)
                        logic.ExecuteCmd(OnlineBattleTests.SetUnit(logic));
                    else if (!Held && controller.Grid.CanHoldTurn())
                    {
                        Held = true;
                        logic.ExecuteCmd(new BattleCmdHoldTurn());
                    }
                    else
                    {
                        logic.ExecuteCmd(new AiController(logic.MyPlayerLogic.Player, controller, new MathLib.Random(1)).Think(false, true, 1, int.MaxValue, 0));
                    }
                }
                return controller.State == BattleControllerState.FINISHED;
            }
        }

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

        private PrivateProfile Mine
        {
            get { return _me.Connection.PrivateProfile; }
        }

        [Fact]
        public void AttackAPveMapPointAndApplyTheResults()
        {
            var zone = Mine.MapManager.TerritoryMap.NetManager.NetObjects.First(o => o.GetComponent<Zone>() != null);
            var state = Mine.PveMapsStates.GetPveMapState(0);
            int point = state.BalanceData.Data.First(p => state.GetPointState(p.GetId()) == PointState.Available).GetId();
            BattleResults? finished = null;

            _me.Connection.StartPveMapBattle(zone.NetId, point, results => finished = results);
            Assert.True(_me.Pump(_handler.Frame));
            Assert.True(_handler.Held);
            var battle = _me.Connection.BattleLogic.BattleController.GetBattleResults();
            Assert.Equal(_me.Connection.PublicProfile.Id, battle.Attacker.PlayerId);
            Assert.Equal(_me.OnServer.Battle.Simulator.BattleController.GetWinnerPlayerId(), battle.WinnerPlayerId);

            int exp = Mine.Hero.Exp;
            _me.Connection.BattleLogic.ApplyBattleResults();
            Assert.NotNull(finished);
            _me.Sync();
            Assert.Null(_me.OnServer.Battle);
            Assert.Equal(Mine.Hero.Exp, _me.OnServer.Profile.Hero.Exp);
            Assert.Equal(Mine.Items.GetItemCount(CurrencyItem.Gold), _me.OnServer.Profile.Items.GetItemCount(CurrencyItem.Gold));
            if (battle.WinnerPlayerId == battle.Attacker.PlayerId)
            {
                Assert.Equal(PointState.Completed, state.GetPointState(point));
                Assert.Equal(PointState.Completed, _me.OnServer.Profile.PveMapsStates.GetPveMapState(0).GetPointState(point));
            }
        }
    }
}

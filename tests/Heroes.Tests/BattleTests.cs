/*
 * Battle rules are checked here against a small balance that the BattleBalance fixture writes to a
 * temporary folder and loads once into the static Balance, so every test in the class reads the
 * same units and slots. The helpers build players from "slot:edid" strings, start a server-side
 * BattleController with a fixed seed, and after each command call ProcessLogic until it reports
 * true. Two tests play whole battles: AI against AI through BattleSimulator, with its log sent
 * through BSON and replayed on a client-side controller, and a random battle from BattleTester.
 * The other tests each check one rule, with the numbers worked out from the balance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using Xunit;

namespace Heroes.Tests
{
    /// <summary>
    /// A small balance, loaded once through ServerBalanceStorage as the server loads its files: a
    /// five-column slot table (a fortification row, two unit rows, two weapon slots), units with
    /// fixed damage, a wall, a weapon, a fireball, and the spell types the AI index requires.
    /// </summary>
    public class BattleBalance
    {
        /// <summary>
        /// Five columns (x 0 to 4): ids 0-4 are the fortification row, 5-9 and 10-14 are two rows
        /// of small slots, and 15 and 16 are big slots under columns 1 and 3. The tests rely on
        /// slot 10 standing directly behind slot 5 in column 0.
        /// </summary>
        const string Slots = @"{'data':[
            {'id':0,'type':'Fortification','x':0,'y':0},{'id':1,'type':'Fortification','x':1,'y':0},{'id':2,'type':'Fortification','x':2,'y':0},
            {'id':3,'type':'Fortification','x':3,'y':0},{'id':4,'type':'Fortification','x':4,'y':0},
            {'id':5,'type':'Small','x':0,'y':1},{'id':6,'type':'Small','x':1,'y':1},{'id':7,'type':'Small','x':2,'y':1},
            {'id':8,'type':'Small','x':3,'y':1},{'id':9,'type':'Small','x':4,'y':1},
            {'id':10,'type':'Small','x':0,'y':2},{'id':11,'type':'Small','x':1,'y':2},{'id':12,'type':'Small','x':2,'y':2},
            {'id':13,'type':'Small','x':3,'y':2},{'id':14,'type':'Small','x':4,'y':2},
            {'id':15,'type':'Big','x':1,'y':3},{'id':16,'type':'Big','x':3,'y':3}]}";

        /// <summary>
        /// The numbers the tests check come from here: swordsman 20 damage with counterStrikeAmount
        /// 0.5 (10 struck back), archer 15 ranged damage and 60 hp, berserker +50 % damage,
        /// fireball 50 magic damage at size 2, rage 0.3, and the priest's skills in order (index 0
        /// resurrect, index 1 bless +5 damage). The spell entries that have only an edid and an id
        /// fill the spell types the AI index requires.
        /// </summary>
        const string Units = @"{'holdTurnIncomingDamageModifier':0.5,'data':[
            {'edid':'swordsman_1','id':1,'unitType':'Unit','attackType':'Melee','hp':100,'size':1,'loot':10,
             'stats':{'damageMin':20,'damageMax':20,'counterStrikeAmount':0.5}},
            {'edid':'archer_1','id':2,'unitType':'Unit','attackType':'Ranged','hp':60,'size':1,'loot':10,
             'stats':{'damageMin':15,'damageMax':15}},
            {'edid':'berserker_1','id':3,'unitType':'Unit','attackType':'Melee','hp':100,'size':1,'stats':{'damageMin':20,'damageMax':20},
             'skills':[{'name':'fury','targets':'Me','effects':[{'specialModifier':'DamageBoost','impact':0.5}]}]},
            {'edid':'wall_1','id':4,'unitType':'Fortification','hp':200,'size':1},
            {'edid':'catapult_1','id':5,'unitType':'Weapon','attackType':'Ranged','hp':150,'size':2,'stats':{'damageMin':30,'damageMax':30}},
            {'edid':'fireball_1','id':6,'unitType':'Spell','size':2,
             'skills':[{'name':'fireball','targets':'CastOnEnemies','effects':[{'specialModifier':'MagicDamage','impact':50}]}]},
            {'edid':'slow_1','id':11,'unitType':'Spell'},{'edid':'speed_1','id':12,'unitType':'Spell'},{'edid':'blind_1','id':13,'unitType':'Spell'},
            {'edid':'bless_1','id':14,'unitType':'Spell'},
            {'edid':'rage_1','id':15,'unitType':'Spell','size':1,
             'skills':[{'name':'rage','targets':'CastOnAllies','rounds':2,'effects':[{'specialModifier':'Rage','impact':0.3}]}]},
            {'edid':'sight_1','id':16,'unitType':'Spell'},
            {'edid':'obstacle_1','id':17,'unitType':'Spell'},{'edid':'magicshield_1','id':18,'unitType':'Spell'},{'edid':'antimagic_1','id':19,'unitType':'Spell'},
            {'edid':'priest_1','id':7,'unitType':'Unit','attackType':'Ranged','hp':50,'size':1,'stats':{'damageMin':5,'damageMax':5},
             'skills':[{'name':'resurrect','targets':'CastOnAllies','effects':[{'specialModifier':'Resurrection','impact':1}]},
                       {'name':'bless','targets':'CastOnAllies','rounds':2,'effects':[{'statsModifier':{'damageMin':5,'damageMax':5}}]}]}]}";

        /// <summary>
        /// xUnit builds this fixture once for BattleTests, so Balance.Initialize sets the global
        /// balance once, before the first test runs.
        /// </summary>
        public BattleBalance()
        {
            BsonHelper.RegisterTypes(true);
            // A fresh GUID in the folder name keeps separate runs from sharing or overwriting each
            // other's files. The empty PveMaps folder is created next to the two balance files.
            string dir = Path.Combine(Path.GetTempPath(), "heroes-battle-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "balance", "PveMaps"));
            // The JSON above uses single quotes so the verbatim strings need no escaping; swapping
            // them for double quotes makes it standard JSON before it is written.
            File.WriteAllText(Path.Combine(dir, "balance", "ArmySlotsBalance.json"), Slots.Replace('\'', '"'));
            File.WriteAllText(Path.Combine(dir, "balance", "UnitsBalance.json"), Units.Replace('\'', '"'));
            Balance.Initialize(new ServerBalanceStorage(dir), false);
        }
    }

    public class BattleTests : IClassFixture<BattleBalance>
    {
        const long Attacker = 1;
        const long Defender = 2;

        /// <summary>
        /// Keeps every broadcast event together with the ids it went to, so the AI battle test can
        /// check what was sent and to how many players.
        /// </summary>
        class RecordingCallback : BattleSimulatorCallback
        {
            public readonly List<KeyValuePair<IOperation, List<long>>> Sent = new List<KeyValuePair<IOperation, List<long>>>();

            public void BroadcastBsonEvent(IOperation e, IEnumerable<long> playerIds)
            {
                // The recipients are copied into a new list at once, so the record holds the ids
                // as they were at send time, however the enumerable is built.
                Sent.Add(new KeyValuePair<IOperation, List<long>>(e, new List<long>(playerIds)));
            }
        }

        /// <summary>
        /// Each "slot:edid" cell puts one unit of that balance entry into the given slot of the
        /// original army. A slot that is not a number makes int.Parse throw. AvailableUnits starts
        /// empty; the spell tests add their spells to it.
        /// </summary>
        static BattlePlayer Player(long id, params string[] cells)
        {
            // cells: "slot:edid"
            var player = new BattlePlayer(id, false, 0) { OriginalArmy = new ArmySquad(), AvailableUnits = new List<Unit>() };
            foreach (var cell in cells)
            {
                var parts = cell.Split(':');
                player.OriginalArmy.SetCellData(int.Parse(parts[0]), new BuildQueueElem { Item = new Unit(parts[1]), Count = 1 });
            }
            return player;
        }

        /// <summary>
        /// ProcessLogic is called until it returns true. Every helper below relies on it doing so
        /// after a finite number of steps; if it never does, this loop never returns.
        /// </summary>
        static void Run(BattleController ctrl)
        {
            while (!ctrl.ProcessLogic())
            {
            }
        }

        /// <summary>
        /// The order is fixed: Init with the battle type and seed 7, register both players, then
        /// StartBattle with the attacker as the priority player. The final Run lets the controller
        /// settle so that the attacker is the active player when the helper returns.
        /// </summary>
        static BattleController StartServerBattle(BattlePlayer attacker, BattlePlayer defender)
        {
            var ctrl = new BattleController(true);
            ctrl.Init(new PveBattle(), 7);
            ctrl.RegisterPlayer(attacker);
            ctrl.RegisterPlayer(defender);
            ctrl.StartBattle(attacker.PlayerId);
            Run(ctrl);
            return ctrl;
        }

        /// <summary>
        /// After each command the logic runs until it settles, so the assertions see the state
        /// after the whole action, turn change included.
        /// </summary>
        static void Execute(BattleController ctrl, long playerId, IOperation cmd)
        {
            ctrl.ProcessCmd(playerId, cmd);
            Run(ctrl);
        }

        // --- the jobs ---

        [Fact]
        public void TwoAiArmiesFightABattleToAResultAndALogThatReplaysIt()
        {
            var cb = new RecordingCallback();
            // Seed 12345 fixes the random rolls; the log keeps it so that the replay below can
            // reproduce them.
            var sim = new BattleSimulator(new PveBattle { MapId = 1, BattleId = 2 }, 12345, cb);
            var attacker = Player(Attacker, "5:swordsman_1", "6:archer_1", "7:swordsman_1", "15:catapult_1");
            // The defender has walls in two fortification slots and three units. The attacker has
            // three units and a catapult in big slot 15.
            var defender = Player(Defender, "0:wall_1", "1:wall_1", "5:swordsman_1", "10:archer_1", "11:berserker_1");
            defender.GrabbableLoot = new ItemStorage(CurrencyItem.Gold, 500);
            sim.RegisterPlayer(attacker);
            sim.RegisterPlayer(defender);
            sim.PriorityPlayer = attacker;
            bool finished = false;
            // The callback sets finished when the battle ends. It is checked right after the
            // second EnableAi, so the whole battle must be fought within that call.
            sim.PrepareToStart(() => finished = true);

            // The battle starts by itself once every side is loaded: the AI is at once.
            sim.EnableAi(Attacker, true);
            // While only one side is under AI control, the battle has not started.
            Assert.Equal(BattleControllerState.WAITING_FOR_PLAYERS, sim.BattleController.State);
            sim.EnableAi(Defender, true);

            Assert.True(finished);
            Assert.Equal(BattleControllerState.FINISHED, sim.BattleController.State);
            BattleResults results = sim.BattleController.GetBattleResults();
            Assert.Equal(Attacker, results.Attacker.PlayerId);
            Assert.Contains(results.WinnerPlayerId, new[] { Attacker, Defender });
            // With player ids 1 and 2, whichever side did not win is the loser, and it must have
            // nothing left alive.
            long loser = results.WinnerPlayerId == Attacker ? Defender : Attacker;
            Assert.False(sim.BattleController.FindPlayer(loser).IsAlive());
            Assert.True(results.BattleTurnsCount > 0);

            BattleLogData log = sim.Log;
            Assert.Equal(12345, log.BattleParamsEvent.RandomSeed);
            Assert.Equal(Attacker, log.StartEvent.PriorityPlayer);
            Assert.Equal(2, log.PlayerJoinEvents.Count);
            Assert.Contains(log.BattleCmds, c => c is BattleCmdPrimaryAction);
            Assert.NotEmpty(log.ServerSideCmds);
            Assert.Contains(cb.Sent, s => s.Key is BattleStartedEvent);
            // A server-side command broadcast to two ids shows that both players received it.
            Assert.Contains(cb.Sent, s => s.Key is BattleCmdServerSideCmd && s.Value.Count == 2);

            // The log goes to a client as BattleLogDataResponse.LogData does, and a client-side
            // controller replays it as BattleLogic does, to the same end.
            var replayLog = BsonHelper.FromBson<BattleLogData>(BsonHelper.ToBson(log));
            // false makes this a client-side controller. It is given the logged battle type and
            // seed, so its random rolls follow the server's.
            var replay = new BattleController(false);
            replay.Init(replayLog.BattleParamsEvent.BattleType, replayLog.BattleParamsEvent.RandomSeed);
            foreach (var join in replayLog.PlayerJoinEvents)
            {
                replay.RegisterPlayer(join.Player);
            }
            replay.StartBattle(replayLog.StartEvent.PriorityPlayer);
            // The server-generated commands come from the log and are added before the first Run,
            // so the client reads them from there as the battle plays out.
            replay.ServerSideGeneratedCmds.AddRange(replayLog.ServerSideCmds);
            Run(replay);
            // Every logged player command is executed in its original order, each with 0 as the
            // sender id.
            foreach (var cmd in replayLog.BattleCmds)
            {
                Execute(replay, 0, cmd);
            }
            // Ending in the same state with the same winner and turn count shows that the log
            // alone reproduces the battle.
            Assert.Equal(BattleControllerState.FINISHED, replay.State);
            Assert.Equal(results.WinnerPlayerId, replay.GetWinnerPlayerId());
            Assert.Equal(results.BattleTurnsCount, replay.GetBattleResults().BattleTurnsCount);
        }

        [Fact]
        public void BattleTesterFightsARandomBattleToAWinner()
        {
            // A fixed Random(3) makes the random battle the same on every run.
            var tester = new BattleTester(new Random(3));
            BattleLog log = tester.RandomBattle(true, true);

            // The tester keeps its simulator to itself and hands out the log; the result is read there.
            var ctrl = ((BattleSimulator)typeof(BattleTester).GetField("_battleSimulator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tester)).BattleController;
            Assert.Same(log, ctrl.Log);
            Assert.Equal(BattleControllerState.FINISHED, ctrl.State);
            BattleResults results = ctrl.GetBattleResults();
            Assert.Contains(results.WinnerPlayerId, new long[] { 1, 2 });
            // Because the ids are 1 and 2, 3 minus the winner's id gives the other player.
            Assert.False(ctrl.FindPlayer(3 - results.WinnerPlayerId).IsAlive());
            Assert.True(results.BattleTurnsCount > 0);
        }

        // --- the rules the jobs rest on ---

        [Fact]
        public void APrimaryActionDealsTheUnitsDamageAndTakesTheCounterstrike()
        {
            // Attacker swordsman in slot 5 against a defender swordsman in 6 with an archer in 7.
            var ctrl = StartServerBattle(Player(Attacker, "5:swordsman_1"), Player(Defender, "6:swordsman_1", "7:archer_1"));

            Execute(ctrl, Attacker, new BattleCmdPrimaryAction { SrcCell = 5, DestPlayerId = Defender, DestCell = 6 });

            // 100 hp minus the swordsman's 20 damage.
            Assert.Equal(80, ctrl.FindPlayer(Defender).GetCell(6).Hp);
            Assert.Equal(90, ctrl.FindPlayer(Attacker).GetCell(5).Hp);  // half of 20 struck back
            // A primary action ends the turn, so the defender becomes the active player.
            Assert.Same(ctrl.FindPlayer(Defender), ctrl.ActivePlayer);

            // A ranged unit strikes from behind and gets no counterstrike.
            Execute(ctrl, Defender, new BattleCmdPrimaryAction { SrcCell = 7, DestPlayerId = Attacker, DestCell = 5 });
            // 90 minus the archer's 15. The archer stays at its full 60 because a ranged attack
            // draws no counterstrike.
            Assert.Equal(75, ctrl.FindPlayer(Attacker).GetCell(5).Hp);
            Assert.Equal(60, ctrl.FindPlayer(Defender).GetCell(7).Hp);
        }

        [Fact]
        public void ADamageBoostSkillAddsItsShareToTheAttack()
        {
            var ctrl = StartServerBattle(Player(Attacker, "5:berserker_1"), Player(Defender, "6:archer_1"));

            Execute(ctrl, Attacker, new BattleCmdPrimaryAction { SrcCell = 5, DestPlayerId = Defender, DestCell = 6 });

            Assert.Equal(30, ctrl.FindPlayer(Defender).GetCell(6).Hp);  // 20 + 50 %
        }

        [Fact]
        public void AnAttackOutOfTurnOrOutOfReachIsRefused()
        {
            // Both swordsmen stand in slot 5. The defender's archer in slot 10 is in row 2 of
            // column 0, directly behind its swordsman.
            var ctrl = StartServerBattle(Player(Attacker, "5:swordsman_1"), Player(Defender, "5:swordsman_1", "10:archer_1"));

            // The attacker holds the first turn, so any action from the defender is out of turn.
            Assert.Throws<BattleLogicException>(() => Execute(ctrl, Defender,
                new BattleCmdPrimaryAction { SrcCell = 5, DestPlayerId = Attacker, DestCell = 5 }));
            // The archer stands behind the swordsman of its column.
            Assert.Throws<BattleLogicException>(() => Execute(ctrl, Attacker,
                new BattleCmdPrimaryAction { SrcCell = 5, DestPlayerId = Defender, DestCell = 10 }));
            // The refused attack leaves the archer at its full 60 hp.
            Assert.Equal(60, ctrl.FindPlayer(Defender).GetCell(10).Hp);
        }

        [Fact]
        public void ASpellCastCostsItsSizeInSpellPointsAndHitsItsTarget()
        {
            var attacker = Player(Attacker, "5:swordsman_1");
            var fireball = new Unit("fireball_1");
            attacker.AvailableUnits.Add(fireball);
            var ctrl = StartServerBattle(attacker, Player(Defender, "12:archer_1"));
            PlayerLogic caster = ctrl.FindPlayer(Attacker);
            // The points are set on the battle's PlayerLogic after the start, so they are the ones
            // the cast is charged against.
            caster.SpellPoints = 3;

            Execute(ctrl, Attacker, new BattleCmdSpellCast { Spell = fireball, DestPlayerId = Defender, DestCell = 12 });

            // The archer's 60 hp minus the fireball's 50.
            Assert.Equal(10, ctrl.FindPlayer(Defender).GetCell(12).Hp);
            // 3 points minus the fireball's size of 2 leaves 1.
            Assert.Equal(1, caster.SpellPoints);
            Assert.Equal(0, caster.SpellsAvailable);
            // SpellsUsed is keyed by the spell's balance id, not by the Unit instance.
            Assert.Equal(1, caster.SpellsUsed[fireball.BalanceData.Id]);
            Assert.Same(caster, ctrl.ActivePlayer);  // a spell does not end the turn
            // One spell a turn, and only with enough points.
            Assert.Throws<BattleLogicException>(() => Execute(ctrl, Attacker,
                new BattleCmdSpellCast { Spell = fireball, DestPlayerId = Defender, DestCell = 12 }));
        }

        [Fact]
        public void AResurrectionIsRefusedOnALivingAllyAndOnAnEmptyCell()
        {
            var ctrl = StartServerBattle(Player(Attacker, "5:priest_1", "6:swordsman_1"), Player(Defender, "5:swordsman_1"));

            Assert.Throws<BattleLogicException>(() => Execute(ctrl, Attacker,
                new BattleCmdAbilityUsage { SrcCell = 5, DestPlayerId = Attacker, DestCell = 6, AbilityId = 0 }));
            // AbilityId 0 is the priest's first skill, resurrect. Cell 6 holds a living swordsman
            // and cell 7 is empty, and each of these is refused.
            Assert.Throws<BattleLogicException>(() => Execute(ctrl, Attacker,
                new BattleCmdAbilityUsage { SrcCell = 5, DestPlayerId = Attacker, DestCell = 7, AbilityId = 0 }));
        }

        [Fact]
        public void ARagedUnitKeepsItsRageBonusWhenBlessedAfter()
        {
            var attacker = Player(Attacker, "5:priest_1", "6:swordsman_1");
            var rage = new Unit("rage_1");
            attacker.AvailableUnits.Add(rage);
            var ctrl = StartServerBattle(attacker, Player(Defender, "5:swordsman_1"));
            // Rage has size 1, so one point pays for exactly one cast.
            ctrl.FindPlayer(Attacker).SpellPoints = 1;
            BattleCell raged = ctrl.FindPlayer(Attacker).GetCell(6);

            Execute(ctrl, Attacker, new BattleCmdSpellCast { Spell = rage, DestPlayerId = Attacker, DestCell = 6 });
            // The rage effect's 0.3 takes 30 of the swordsman's 100 hp and adds the same amount to
            // its damage.
            Assert.Equal(70, raged.Hp);   // 30 % of 100 paid for 30 more damage
            // AbilityId 1 is the priest's second skill, bless, which adds 5 to damage for 2
            // rounds.
            Execute(ctrl, Attacker, new BattleCmdAbilityUsage { SrcCell = 5, DestPlayerId = Attacker, DestCell = 6, AbilityId = 1 });

            Assert.Equal(70, raged.Hp);
            // The bless that followed leaves the rage bonus of 30 in place.
            Assert.Equal(30, raged.RageDamageBoost);
            Assert.Equal(55, raged.CurrentStats.DamageMin);   // 20 + 30 rage + 5 bless
        }

        [Fact]
        public void TheAiRanksALostBattleBelowTheSamePositionStillInPlay()
        {
            var attacker = Player(Attacker, "5:swordsman_1");
            var fireball = new Unit("fireball_1");
            attacker.AvailableUnits.Add(fireball);
            // The priest in slot 12 has 50 hp, exactly the fireball's damage, so the cast below
            // kills it.
            var ctrl = StartServerBattle(attacker, Player(Defender, "5:swordsman_1", "12:priest_1"));
            PlayerLogic me = ctrl.FindPlayer(Attacker);
            PlayerLogic enemy = ctrl.FindPlayer(Defender);
            me.SpellPoints = 3;
            var myStrategy = new Strategy(true);
            var enemyStrategy = new Strategy(false);
            // Both army descriptions are taken at the start and passed to EstimateRank unchanged
            // in both calls, so only the controller's state differs between the two estimates.
            var myStart = ArmyDesc.DescribeArmy(me, myStrategy, enemy);
            var enemyStart = ArmyDesc.DescribeArmy(enemy, enemyStrategy, me);

            Execute(ctrl, Attacker, new BattleCmdSpellCast { Spell = fireball, DestPlayerId = Defender, DestCell = 12 });
            Assert.Equal(0, enemy.GetCell(12).Hp);
            // The rank of the position while the battle is still in play, after the priest has
            // fallen.
            double inPlay = MinimaxSolver.EstimateRank(ctrl, me, myStrategy, myStart, enemy, enemyStrategy, enemyStart, null).EstimatedValue;
            // a paid withdrawal loses the battle and leaves both armies as they stand
            Execute(ctrl, Attacker, new BattleCmdWithdrawBattle { PlayerId = Attacker, PaidPrice = new ItemStorage(CurrencyItem.Premium, 5) });
            Assert.Equal(Defender, ctrl.GetWinnerPlayerId());

            // The armies are the same as in the first estimate; only the lost battle separates the
            // two, and it must lower the value.
            Assert.True(MinimaxSolver.EstimateRank(ctrl, me, myStrategy, myStart, enemy, enemyStrategy, enemyStart, null).EstimatedValue < inPlay);
        }

        [Fact]
        public void AFreeWithdrawalLosesTheBattleAndTheArmyAPaidOneKeepsTheArmy()
        {
            var free = StartServerBattle(Player(Attacker, "5:swordsman_1"), Player(Defender, "5:swordsman_1"));
            // The defender withdraws while the attacker holds the turn, and the withdrawal is
            // still accepted.
            Execute(free, Defender, new BattleCmdWithdrawBattle { PlayerId = Defender });

            Assert.Equal(BattleControllerState.FINISHED, free.State);
            Assert.Equal(GameState.WithdrawByDisconnect, free.FindPlayer(Defender).State);
            Assert.Equal(Attacker, free.GetWinnerPlayerId());
            // Without a price the withdrawing side loses its army: the swordsman ends at 0 hp.
            Assert.Equal(0, free.FindPlayer(Defender).GetCell(5).Hp);

            var paid = StartServerBattle(Player(Attacker, "5:swordsman_1"), Player(Defender, "5:swordsman_1"));
            // Paid with 5 Premium, the withdrawal still loses the battle, but the state is
            // Withdraw instead of WithdrawByDisconnect and the swordsman keeps all 100 hp.
            Execute(paid, Attacker, new BattleCmdWithdrawBattle { PlayerId = Attacker, PaidPrice = new ItemStorage(CurrencyItem.Premium, 5) });

            Assert.Equal(BattleControllerState.FINISHED, paid.State);
            Assert.Equal(GameState.Withdraw, paid.FindPlayer(Attacker).State);
            Assert.Equal(Defender, paid.GetWinnerPlayerId());
            Assert.Equal(100, paid.FindPlayer(Attacker).GetCell(5).Hp);
        }

        [Fact]
        public void APlayerUnderAiControlCannotReportItselfConnectedUntilReleased()
        {
            // Seed 1 and no callback; nothing here is broadcast or recorded.
            var sim = new BattleSimulator(new PveBattle(), 1, null);
            sim.RegisterPlayer(Player(Attacker, "5:swordsman_1"));
            sim.RegisterPlayer(Player(Defender, "5:swordsman_1"));
            sim.EnableAi(Defender, true);

            // A player under AI control may not report itself connected, and a player who is not
            // under AI control may not report the AI state. Each attempt throws.
            Assert.Throws<Exception>(() => sim.OnBattleCmd(Defender, BattleCmdNetworkState.CreateConnectedState(Defender, 1m)));
            Assert.Throws<Exception>(() => sim.OnBattleCmd(Attacker, BattleCmdNetworkState.CreateAiState(Attacker)));

            // Once the AI lets go of the defender, the same connected report is accepted and
            // reaches the player's network state.
            sim.EnableAi(Defender, false);
            sim.OnBattleCmd(Defender, BattleCmdNetworkState.CreateConnectedState(Defender, 1m));
            Assert.Equal(BattleCmdNetworkState.State.Connected, sim.BattleController.FindPlayer(Defender).PlayerNetworkState.PlayerState);
        }
    }
}

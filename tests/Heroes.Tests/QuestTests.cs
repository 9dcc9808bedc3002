/*
 * Tests quest progress and game event score counters by sending quest messages through
 * Balance.Instance.Publish for one profile and execution context, built fresh for each test from
 * TestBalance. Quest tests publish raid results or level up the town hall, then call
 * QuestBalance.Process before reading the quest's state. Counter tests activate a counter with
 * this class as its score receiver, publish messages, deactivate it, and compare the scores
 * gathered in _scores. Raid and Hit build the battle results and hp-change messages that the tests
 * publish.
 */
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Game.Map;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Heroes.Common.Game.ScoreCounters;
using Heroes.Common.Operations;
using Xunit;
using BattleOutcome = Heroes.Common.Game.Battle.BattleResults;

namespace Heroes.Tests
{
    // Quests and game event scores as the quest messages reach Balance.Publish.
    [Collection("Balance")]
    public class QuestTests : IScoreReciever
    {
        /// <summary>
        /// Player ids. Raid makes whichever of the two is not attacking the defender.
        /// </summary>
        private const long Me = 7;
        private const long Enemy = 9;

        private readonly PrivateProfile _profile;
        private readonly QuestExecutionContext _context;
        /// <summary>
        /// Every score passed to AddScore, in order of arrival. The counter tests compare this
        /// whole list.
        /// </summary>
        private readonly List<int> _scores = new List<int>();

        public QuestTests()
        {
            // The balance is static and is loaded first, because NewProfile reads the town hall
            // data from it.
            TestBalance.Load();
            _profile = TestBalance.NewProfile(Me);
            _context = new QuestExecutionContext(_profile, null);
            // Sets the starting quest states for this profile. After this the default-tag quests
            // read Active, while the daily quest stays Undefined.
            Balance.QuestBalance.InitializeStates(_context);
        }

        [Fact]
        public void AQuestFinishesOnceTheRaidsItAsksForAreWon()
        {
            var quest = Balance.QuestBalance.GetData("win_raids");
            Assert.Equal(QuestState.Active, quest.GetState(_context));

            // Only the first of these three counts toward the JSON count of 2: Me attacked and
            // won. So the progress text reads "1/2".
            Publish(Raid(Me, Me));
            Publish(Raid(Me, Enemy));   // lost
            Publish(Raid(Enemy, Me));   // defended: not a raid of the player's
            // Quest state is read only after Process has run over the published messages.
            Balance.QuestBalance.Process(_context);
            Assert.Equal(QuestState.Active, quest.GetState(_context));
            Assert.Equal("1/2", quest.Logic.GetProgressText(_context, null));

            // A second won raid of Me's reaches the count of 2.
            Publish(Raid(Me, Me));
            Balance.QuestBalance.Process(_context);
            Assert.Equal(QuestState.Finished, quest.GetState(_context));
        }

        [Fact]
        public void AQuestFinishesWhenTheBuildingIsUpgraded()
        {
            var quest = Balance.QuestBalance.GetData("upgrade_town_hall");
            Assert.Equal(QuestState.Active, quest.GetState(_context));

            // NewProfile gave the hall level 1. This single level up is all the quest, whose JSON
            // gives count 2, is given before Process.
            _profile.MapManager.HomeTown.GetComponent<TypeLevelComponent>().DoLevelUp();
            Balance.QuestBalance.Process(_context);

            Assert.Equal(QuestState.Finished, quest.GetState(_context));
        }

        [Fact]
        public void ADailyQuestTheServerActivatedFinishes()
        {
            var quest = Balance.QuestBalance.GetData("daily_raid");
            Assert.Equal(QuestState.Undefined, quest.GetState(_context));   // only the server activates daily quests

            // Puts the quest into slot 0 as Active, the way a server update would. One won raid
            // then meets its count of 1.
            _profile.DailyQuestManager.ApplyChanges(_context, new UpdateDailyQuestsEvent
            {
                DailyQuestSlots = new List<UpdateDailyQuestsEvent.SlotData>
                {
                    new UpdateDailyQuestsEvent.SlotData
                    {
                        SlotId = 0,
                        Slot = new DailyQuestManager.DailyQuestSlot { QuestId = quest.GetId(), Rarity = 1 },
                        QuestState = new QuestStateManager.QuestData { State = QuestState.Active }
                    }
                }
            });
            Publish(Raid(Me, Me));
            Balance.QuestBalance.Process(_context);

            Assert.Equal(QuestState.Finished, quest.GetState(_context));
        }

        [Fact]
        public void AGameEventCountsTheUnitsKilledInARaid()
        {
            // With CountAlliesToMinus set, units Me loses are subtracted. Below, 3 killed minus 1
            // lost gives the expected single score of 2.
            var counter = new KillUnitsEx { CountAlliesToMinus = true };
            counter.Activate(this);

            var raid = Raid(Me, Me);
            raid.Results.QuestMessages.Add(Hit(Me, Enemy, 3, 5, 0));    // killed: size 3
            raid.Results.QuestMessages.Add(Hit(Me, Enemy, 2, 9, 4));    // hit only
            // HpAfter of -1 is below zero and still counts as a kill, while 9 to 4 does not.
            raid.Results.QuestMessages.Add(Hit(Enemy, Me, 1, 2, -1));   // own unit lost: size 1
            Publish(raid);
            // The second publish happens after Deactivate, so it must add nothing to _scores.
            counter.Deactivate();
            Publish(raid);

            Assert.Equal(new[] { 2 }, _scores);
        }

        [Fact]
        public void AKillCounterCountsOnlyTheUnitsItsFiltersName()
        {
            // as the counter's JSON leaves them: the attack and unit types not given stay None
            var counter = new KillUnits { SrcUnitFilter = new UnitFilter { UnitType = UnitType.Unit }, DestUnitFilter = new UnitFilter { Edid = "archer_1" } };
            counter.Activate(this);

            var swordsman = new UnitBalanceData { Edid = "swordsman_1", Type = "swordsman", UnitType = UnitType.Unit, AttackType = AttackType.Melee };
            var archer = new UnitBalanceData { Edid = "archer_1", Type = "archer", UnitType = UnitType.Unit, AttackType = AttackType.Ranged };
            // Only this hit matches both filters: the source is of UnitType.Unit and the target is
            // archer_1. The next hit fails the Edid filter on its target, so exactly one score of
            // 1 is recorded.
            Publish(new HpChanged { SrcPlayerId = Me, DestPlayerId = Enemy, SrcUnit = swordsman, DestUnit = archer, HpBefore = 5, HpAfter = 0 });
            Publish(new HpChanged { SrcPlayerId = Me, DestPlayerId = Enemy, SrcUnit = archer, DestUnit = swordsman, HpBefore = 5, HpAfter = 0 });
            counter.Deactivate();

            Assert.Equal(new[] { 1 }, _scores);
        }

        [Fact]
        public void ExperienceScoresOnlyWhenEarned()
        {
            var counter = new EarnExp();
            counter.Activate(this);

            Publish(new ExpEarned { Exp = 120 });
            // A negative amount of experience must not produce a score.
            Publish(new ExpEarned { Exp = -5 });
            counter.Deactivate();

            Assert.Equal(new[] { 120 }, _scores);
        }

        /// <summary>
        /// Checks that the counter passes back the same context the test published with.
        /// </summary>
        void IScoreReciever.AddScore(IQuestExecutionContext context, int score)
        {
            Assert.Same(_context, context);
            _scores.Add(score);
        }

        private void Publish<TMessage>(TMessage msg)
        {
            Balance.Instance.Publish(_context, msg);
        }

        // A raid of attacker on the other player (the defender, EnemyRaidResponse.UserId).
        private static BattleResults Raid(long attacker, long winner)
        {
            // The defender's id goes into FindEnemyRaidResponse.UserId. That is how a raid is told
            // apart from one defended by Me.
            long defender = attacker == Me ? Enemy : Me;
            return new BattleResults
            {
                BattleType = new RaidBattle(new FindEnemyRaidResponse { UserId = defender }, 0, 0m),
                Results = new BattleOutcome { WinnerPlayerId = winner, QuestMessages = new List<IQuestMessage>() }
            };
        }

        /// <summary>
        /// destSize becomes DestUnit.Size, which the kill counter scores. The source unit keeps its
        /// defaults.
        /// </summary>
        private static HpChanged Hit(long src, long dest, int destSize, int hpBefore, int hpAfter)
        {
            return new HpChanged
            {
                SrcPlayerId = src,
                DestPlayerId = dest,
                SrcUnit = new UnitBalanceData(),
                DestUnit = new UnitBalanceData { Size = destSize },
                HpBefore = hpBefore,
                HpAfter = hpAfter
            };
        }
    }
}

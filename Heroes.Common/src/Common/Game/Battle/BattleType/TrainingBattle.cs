/*
 * Practice battle with no rewards: exp, raid score, arena score and item change are all zero.
 * Applying results only increments the training counter and logs statistics. It needs army setup,
 * its log is not stored, and donated army is not allowed.
 */
using Heroes.Common.Balance;
using Heroes.Common.Game.Map;

namespace Heroes.Common.Game.Battle.BattleType
{

    public class TrainingBattle : BattleType
    {
        public override Game.BattleType Type
        {
            get { return Game.BattleType.Training; }
        }

        public override int GetArenaScore(long playerId, BattleResults battleResults)
        {
            return 0;
        }

        public override ItemStorage GetItemsChange(long playerId, BattleResults battleResults)
        {
            return new ItemStorage();
        }

        /// <summary>
        /// Zero base exp; the "xp" statistic still goes through GetTotalExp and its VIP and premium
        /// steps.
        /// </summary>
        public override int GetExp(long playerId, BattleResults battleResults)
        {
            return 0;
        }

        public override int GetRaidScore(long playerId, BattleResults battleResults)
        {
            return 0;
        }

        protected override void DoApplyBattleResults(long playerId, PrivateProfile privateProfile, BattleResults battleResults, bool wasOnline)
        {
            // The only profile change is this counter; no items or exp are granted here.
            privateProfile.Counters.TrainingBattleCount += 1;
            var statistics = new StatisticsBuilder("btl")
                .Append("t", "t")
                .Append("atk", battleResults.Attacker.PlayerId)
                .Append("def", battleResults.Defender.PlayerId)
                .Append("ep", privateProfile.EstimatePower(ArmyType.Online).ComputeFinalValue());
            AppendCommonStatistics(statistics, playerId, privateProfile, battleResults);
            privateProfile.LogStatistics(statistics, false);
        }

        public override bool ShouldBeReplacedByAi(long playerId)
        {
            return false;
        }

        public override bool CanUseDonatedArmy(long playerId)
        {
            return false;
        }

        /// <summary>
        /// Training battles do not keep a battle log.
        /// </summary>
        public override bool ShouldStoreLog()
        {
            return false;
        }

        public override bool ShouldSetupArmy()
        {
            return true;
        }
    }
}

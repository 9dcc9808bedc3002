/*
 * PvE battle identified by map id and battle id, both serialized. Exp is the base exp scaled by
 * the PvE modifier, and both loot kinds are credited straight to the profile under "pb". The
 * critical strike switch is read from that map's battle entry.
 */
using System;
using Heroes.Common.Balance;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;

namespace Heroes.Common.Game.Battle.BattleType
{
    public class PveBattle : BattleType
    {
        [JsonProperty]
        public int MapId { get; set; }

        [JsonProperty]
        public int BattleId { get; set; }

        public PveBattle()
        {
        }

        public override Game.BattleType Type
        {
            get { return Game.BattleType.Pve; }
        }

        public override int GetExp(long playerId, BattleResults battleResults)
        {
            // Zero stays zero; otherwise the scaled value is floored at 1. Example: base 10 with a
            // modifier of 0.05 gives 0, which becomes 1.
            var resultExp = base.GetExp(playerId, battleResults);
            if (resultExp == 0)
                return 0;

            resultExp = (int) (resultExp*Balance.Balance.CommonBalance.PveBattleExpModifier);

            return Math.Max(1, resultExp);
        }

        protected override void DoApplyBattleResults(long playerId, PrivateProfile privateProfile, BattleResults battleResults, bool wasOnline)
        {
            var myResult = battleResults.FindByPlayerId(playerId);

            // Grabbed and reward loot are credited separately, then the total exp.
            privateProfile.Add("pb", battleResults.GrabbedLoot);
            privateProfile.Add("pb", battleResults.RewardLoot);
            privateProfile.AddExp(GetTotalExp(playerId, battleResults));

            var result = battleResults.FindByPlayerId(playerId);
            var statistics = new StatisticsBuilder("btl")
                .Append("t", "p")
                .Append("mapId", MapId)
                .Append("btlId", BattleId)
                .Append("ltg", battleResults.GrabbedLoot.GetItemCount(CurrencyItem.Gold))
                .Append("lt", new ItemStorage().Add(battleResults.RewardLoot).Add(battleResults.GrabbedLoot).GetItemCount(CurrencyItem.Gold))
                .Append("ep", privateProfile.EstimatePower(ArmyType.Raid).ComputeFinalValue());
            AppendCommonStatistics(statistics, playerId, privateProfile, battleResults);
            privateProfile.LogStatistics(statistics, false);
        }

        public override bool CanUseDonatedArmy(long playerId)
        {
            return false;
        }

        public override bool IsCriticalStrikeDisabled(long playerId)
        {
            // Only the id long.MaxValue can have critical strikes disabled, and only if the map's
            // battle entry sets the flag. Short-circuit evaluation skips the balance lookup for
            // every other id.
            return playerId == long.MaxValue && Balance.Balance.GetPveMapBalance(MapId).GetData(BattleId).DisableCriticalStrike;
        }
    }
}

/*
 * Online PvP battle driven by a bet and a set of rating variants, both serialized with the battle.
 * The winner gains the bet amount and the loser pays it; both sides also get a league bonus. Exp
 * is the base exp raised by the bet's AdditionalExp. Applying results updates counters, credits or
 * spends items under "ob" and logs statistics.
 */
using System;
using Heroes.Common.Balance;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;
using Heroes.Common.Operations;

namespace Heroes.Common.Game.Battle.BattleType
{
    public class OnlineBattle : BattleType
    {
        [JsonProperty]
        private OnlinePvpBet _bet;

        [JsonProperty]
        private RatingValueVariants _ratingValueVariants;

        public OnlinePvpBet Bet
        {
            get { return _bet; }
        }

        public OnlineBattle(OnlinePvpBet bet, RatingValueVariants ratingChange)
        {
            _bet = bet;
            _ratingValueVariants = ratingChange;
        }

        public override Game.BattleType Type
        {
            get { return Game.BattleType.Online; }
        }

        public override int GetExp(long playerId, BattleResults battleResults)
        {
            // Example: base exp 100 with AdditionalExp 0.5 gives 150, truncated. GetTotalExp then
            // adds VIP and premium bonuses on top.
            return (int) (base.GetExp(playerId, battleResults)*(1m + _bet.AdditionalExp));
        }

        public override bool ShouldAddLeagueBonus(long playerId)
        {
            return true;
        }

        public override int GetArenaScore(long playerId, BattleResults battleResults)
        {
            // The variant is chosen by whether the player attacked and whether they won.
            return _ratingValueVariants.GetFinalRating(playerId == battleResults.Attacker.PlayerId, playerId == battleResults.WinnerPlayerId);
        }

        public override ItemStorage GetItemsChange(long playerId, BattleResults battleResults)
        {
            // Cloning keeps the bet's own amount unchanged; the loser gets a negated copy.
            return (battleResults.WinnerPlayerId == playerId
                ? _bet.Amount.Clone()
                : _bet.Amount.Clone().Multiply(-1));
        }

        /// <summary>
        /// Exp is granted first, then the bet change, then the league bonus. The win branch both
        /// records and adds the positive bet change.
        /// </summary>
        protected override void DoApplyBattleResults(long playerId, PrivateProfile privateProfile, BattleResults battleResults, bool wasOnline)
        {
            var myResult = battleResults.FindByPlayerId(playerId);
            privateProfile.AddExp(GetTotalExp(playerId, battleResults));

            ItemStorage itemsChange = GetItemsChange(playerId, battleResults);
            privateProfile.Counters.OnlinePvpCount += 1;
            if (battleResults.WinnerPlayerId == playerId)
            {
                privateProfile.Counters.OnlinePvpWonCount += 1;
                privateProfile.Counters.WinInOnlinePvpCount += 1;
                privateProfile.Counters.OnlineBetsWon.Add(itemsChange);
                privateProfile.Add("ob", itemsChange);
            }
            else
            {
                // The loser's change is negative, so it is negated back to a positive amount for
                // Spend and the lost-bets counter.
                var lost = itemsChange.Clone().Multiply(-1);
                privateProfile.Counters.OnlineBetsLost.Add(lost);
                privateProfile.Spend("ob", lost);
            }

            // Computed for winner and loser alike. The base includes the item change, which is
            // negative for the loser.
            var leagueBonus = GetLeagueBonus(playerId, battleResults);
            privateProfile.Add("ob", leagueBonus);

            var result = battleResults.FindByPlayerId(playerId);
            var statistics = new StatisticsBuilder("btl")
                .Append("t", "o")
                .Append("atk", battleResults.Attacker.PlayerId)
                .Append("def", battleResults.Defender.PlayerId)
                .Append("rt", GetArenaScore(result.PlayerId, battleResults))
                .Append("lt", itemsChange.GetItemCount(CurrencyItem.Gold))
                .Append("ll", leagueBonus.GetItemCount(CurrencyItem.Gold))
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

        public override bool ShouldSetupArmy()
        {
            return true;
        }
    }
}

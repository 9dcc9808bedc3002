/*
 * Base for every battle kind: it turns BattleResults plus balance data into experience, league
 * bonus loot and per-player settings. Subclasses supply Type and DoApplyBattleResults and override
 * the virtual hooks. GetExp and GetItemsChange feed GetTotalExp and GetLeagueBonus, so an override
 * changes both reward paths at once. ApplyBattleResults is the entry point: it publishes quest
 * messages and then hands off to the subclass. The remaining virtuals default to no scores, no
 * item change, no AI takeover and no league bonus.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Heroes.Common.Operations;

namespace Heroes.Common.Game.Battle.BattleType
{
    public abstract class BattleType
    {
        /// <summary>
        /// Optional per-player overrides; null means every player uses their own values.
        /// </summary>
        [JsonProperty]
        public List<BattleTypePlayerParams> PlayersParams { get; set; }

        /// <summary>
        /// The first entry whose PlayerId matches replaces the player's own support unit size; with
        /// no list or no match the player's value is used.
        /// </summary>
        public int GetAvailableSupportUnitsSize(PlayerLogic playerLogic)
        {
            if (PlayersParams != null)
            {
                var p = PlayersParams.Find(x => x.PlayerId == playerLogic.Player.PlayerId);
                if (p != null)
                    return p.AvailableSupportUnitsSizeOverride;
            }
            return playerLogic.Player.AvailableSupportUnitsSize;
        }

        /// <summary>
        /// VIP bonus is computed from the base exp, then the premium unit bonus is computed from
        /// the VIP-raised total, so the order changes the result. FindByPlayerId must find the
        /// player, or the VIP check dereferences null.
        /// </summary>
        public int GetTotalExp(long playerId, BattleResults battleResults)
        {
            var resultExp = GetExp(playerId, battleResults);
            if (battleResults.FindByPlayerId(playerId).VipActivated) resultExp += Balance.Balance.CommonBalance.ComputeVipExp(resultExp);

            var premiumUnitsCount = GetPremiumUnitsCount(playerId, battleResults);
            resultExp += Balance.Balance.CommonBalance.ComputePremiumUnitsExp(resultExp, premiumUnitsCount);

            return resultExp;
        }

        /// <summary>
        /// Only battle kinds that opt in get a bonus; otherwise an empty storage comes back. The
        /// base is grabbed plus reward loot plus the battle's own item change. It is scaled by the
        /// league multiplier times the share of the enemy army destroyed. Example: enemy size 20, 5
        /// left, so 15 lost and llf is 0.75. A league value of 0.2 becomes 0.15, and 100 gold of
        /// base loot gives 15. The (int) cast truncates.
        /// </summary>
        public ItemStorage GetLeagueBonus(long playerId, BattleResults battleResults)
        {
            var leagueBonus = new ItemStorage();

            if (ShouldAddLeagueBonus(playerId))
            {
                var playerResults = battleResults.FindByPlayerId(playerId);
                var enemyResults = battleResults.FindEnemyForPlayer(playerId);

                var baseLoot = new ItemStorage();
                baseLoot.Add(battleResults.GrabbedLoot);
                baseLoot.Add(battleResults.RewardLoot);
                baseLoot.Add(GetItemsChange(playerId, battleResults));

                var leagueBonusPercent = Balance.Balance.CommonBalance.LeagueBalance.Leagues[playerResults.LeagueLevel].BonusLootPercent;

                var enemyArmySize = ArmyHelper.GetArmySize(enemyResults.ArmyBefore);
                var enemyArmyLoses = enemyArmySize - ArmyHelper.GetArmySize(enemyResults.ArmyAfter);

                decimal llf = 0;
                // An empty enemy army leaves llf at 0, avoiding division by zero. The clamp keeps
                // the share in [0, 1] even if the army grew.
                if (enemyArmySize > 0)
                {
                    llf = (decimal) enemyArmyLoses/(decimal) enemyArmySize;
                    llf = MathLib.Math.Clamp(llf, 0, 1);
                }
                leagueBonusPercent *= llf;

                foreach (var kv in baseLoot.Items)
                    leagueBonus.Add(kv.Key, (int)(kv.Value * leagueBonusPercent));
            }

            return leagueBonus;
        }

        /// <summary>
        /// Counts distinct premium unit types in the starting army with a positive count. The
        /// HashSet means two cells of the same type count once.
        /// </summary>
        public int GetPremiumUnitsCount(long playerId, BattleResults battleResults)
        {
            var premiumUnits = new HashSet<string>();
            var playerResults = battleResults.FindByPlayerId(playerId);
            for (var i = 0; i < playerResults.ArmyBefore.CellsCount; ++i)
            {
                var buildingData = playerResults.ArmyBefore.GetCellData(i);
                var unit = buildingData.Item as Unit;
                if (unit != null)
                    if (buildingData.Count > 0 && Balance.Balance.ShopBalance.IsPremiumUnit(unit.BalanceData.Type))
                        premiumUnits.Add(unit.BalanceData.Type);
            }
            return premiumUnits.Count;
        }

        public abstract Game.BattleType Type { get; }
        /// <summary>
        /// Exp comes from the cost of what the enemy lost, spells included, scaled by the player's
        /// ExpMultiplier and truncated. A zero result returns 0 early, so the minimum of 1 below
        /// applies only when something was lost. Example: cost 100, multiplier 1, hero skill 0.1
        /// gives 110, then a win modifier of 1.5 gives 165.
        /// </summary>
        public virtual int GetExp(long playerId, BattleResults battleResults)
        {
            var enemyResults = battleResults.FindEnemyForPlayer(playerId);
            var playerResults = battleResults.FindByPlayerId(playerId);
            var lostsCost = ArmyHelper.ComputeExp(ArmyHelper.ComputeLosts(enemyResults.ArmyBefore, enemyResults.ArmyAfter, enemyResults.SpellsUsageStatistics));

            lostsCost = (int) (lostsCost*playerResults.ExpMultiplier);

            if (lostsCost == 0)
                return 0;

            if (playerResults.Hero != null)
                lostsCost = (int) (lostsCost*(1.0m + Balance.Balance.SkillBalance.GetData("additional_exp").GetEffect<decimal>(playerResults.Hero)));

            if (playerId == battleResults.WinnerPlayerId)
                return Math.Max(1, (int) ( lostsCost * Balance.Balance.CommonBalance.BattleWinExpModifier));
            else
                return Math.Max(1, (int)(lostsCost * Balance.Balance.CommonBalance.BattleLoseExpModifier));
        }

        public virtual int GetRaidScore(long playerId, BattleResults battleResults)
        {
            return 0;
        }

        public virtual int GetArenaScore(long playerId, BattleResults battleResults)
        {
            return 0;
        }

        public virtual ItemStorage GetItemsChange(long playerId, BattleResults battleResults)
        {
            return new ItemStorage();
        }

        public virtual bool CanUseDonatedArmy(long playerId)
        {
            return false;
        }

        protected abstract void DoApplyBattleResults(
            long playerId,
            PrivateProfile privateProfile,
            BattleResults battleResults,
            bool wasOnline
            );

        /// <summary>
        /// Quest listeners get each recorded quest message and then a summary message carrying the
        /// results and this battle kind, before the subclass applies rewards.
        /// </summary>
        public void ApplyBattleResults(
            long playerId,
            PrivateProfile privateProfile,
            BattleResults battleResults,
            bool wasOnline
            )
        {
            foreach (var msg in battleResults.QuestMessages)
                Balance.Balance.Instance.Publish(new QuestExecutionContext(privateProfile, null), msg);

            Balance.Balance.Instance.Publish(new QuestExecutionContext(privateProfile, null), new Game.QuestConditions.QuestMessages.BattleResults
            {
                Results = battleResults,
                BattleType = this,
            });

            DoApplyBattleResults(playerId, privateProfile, battleResults, wasOnline);
        }

        public virtual Time GetReconnectTimeout(long playerId)
        {
            return Balance.Balance.CommonBalance.OnlineBattleReconnectTimeout;
        }


        public virtual bool ShouldBeReplacedByAi(long playerId)
        {
            return false;
        }

        public virtual bool ShouldStoreLog()
        {
            return true;
        }


        public virtual bool IsRevengeBattle()
        {
            return false;
        }

        public virtual bool ShouldAddLeagueBonus(long playerId)
        {
            return false;
        }

        public virtual bool ShouldSetupArmy()
        {
            return false;
        }

        public virtual bool IsCriticalStrikeDisabled(long playerId)
        {
            return false;
        }

        /// <summary>
        /// Writes the fields shared by all battle kinds plus one entry per spell, unit and donate
        /// usage, keyed by prefix and balance id. Hero is dereferenced directly here, so callers
        /// need a hero on the player's results.
        /// </summary>
        protected void AppendCommonStatistics(
            StatisticsBuilder builder,
            long playerId,
            PrivateProfile privateProfile,
            BattleResults battleResults
            )
        {
            var playerResults = battleResults.FindByPlayerId(playerId);
            // "xp" is recomputed through GetTotalExp, matching what DoApplyBattleResults grants.
            builder
                .Append("res", battleResults.WinnerPlayerId == playerId ? "w" : "l")
                .Append("xp", GetTotalExp(playerResults.PlayerId, battleResults))
                .Append("dur", battleResults.BattleDuration)
                .Append("trn", battleResults.BattleTurnsCount)
                .Append("asz", playerResults.Hero.GetSkillLevel("hero_army_size"))
                .Append("ssz", playerResults.Hero.GetSkillLevel("mana"))
                .Append("in", playerResults.OnlineAtFinish ? 1 : 0);
            foreach (var kv in playerResults.SpellsUsageStatistics)
                builder.Append("s_" + kv.Key.BalanceData.Id, kv.Value);
            foreach (var kv in playerResults.UnitUsageStatistics)
                builder.Append("a_" + kv.Key.BalanceData.Id, kv.Value);
            foreach (var kv in playerResults.DonateUsageStatistics)
                builder.Append("d_" + kv.Key.BalanceData.Id, kv.Value);
        }
    }
}

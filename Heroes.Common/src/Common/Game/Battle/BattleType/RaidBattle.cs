/*
 * Raid between an attacker and the defender named by EnemyRaidResponse.UserId; its Type reports
 * Siege. The defender is played by AI and gets no exp and no league bonus. When results are
 * applied, the defender's fort army is restored, grabbed loot is taken from mines, reward loot is
 * spent and a protective shield length is set. The attacker keeps the surviving raid army and
 * gains the loot. Both sides then get league bonus and exp, and statistics are logged.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;
using Heroes.Common.Operations;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game.Battle.BattleType
{
    public class RaidBattle : BattleType
    {
        [JsonProperty]
        public FindEnemyRaidResponse EnemyRaidResponse { get; private set; }

        [JsonProperty]
        public decimal Complexity { get; private set; }

        [JsonProperty]
        public int ComplexityLevel { get; private set; }

        public RaidBattle(FindEnemyRaidResponse enemyRaidResponse, int complexityLevel, decimal complexity)
        {
            EnemyRaidResponse = enemyRaidResponse;
            ComplexityLevel = complexityLevel;
            Complexity = complexity;
        }

        public override Game.BattleType Type
        {
            get { return Game.BattleType.Siege; }
        }

        public override int GetExp(long playerId, BattleResults battleResults)
        {
            // The defender earns no base exp.
            if (playerId == EnemyRaidResponse.UserId)
                return 0;
            return base.GetExp(playerId, battleResults);
        }

        public override bool ShouldAddLeagueBonus(long playerId)
        {
            if (playerId != EnemyRaidResponse.UserId)
                return true;
            return false;
        }

        public override bool CanUseDonatedArmy(long playerId)
        {
            return true;
        }

        public override int GetRaidScore(long playerId, BattleResults battleResults)
        {
            // Uses the rating variants delivered with the raid response.
            return EnemyRaidResponse.RatingValueVariants.GetFinalRating(playerId == battleResults.Attacker.PlayerId, playerId == battleResults.WinnerPlayerId);
        }

        public override bool IsRevengeBattle()
        {
            return EnemyRaidResponse.IsRevenge;
        }

        /// <returns>Размер оружия</returns>
        public static int ComputeWeaponsSize(ArmySquad squad)
        {
            // Adds each weapon cell's Size once, however large its Count, skipping empty cells.
            var result = 0;
            for (var i = 0; i < squad.CellsCount; ++i)
            {
                var cell = squad.GetCellData(i);
                var unit = cell.Item as Unit;
                if (unit != null)
                    if (cell.Count > 0 && unit.BalanceData.UnitType == UnitType.Weapon)
                        result += unit.BalanceData.Size;
            }
            return result;
        }

        /// <returns>Размер юнитов атакующего типа</returns>
        public static int ComputeUnitsSize(ArmySquad squad)
        {
            // Same sum as for weapons, but for unit-type cells whose attack type is not
            // Placeholder.
            var result = 0;
            for (var i = 0; i < squad.CellsCount; ++i)
            {
                var cell = squad.GetCellData(i);
                var unit = cell.Item as Unit;
                if (unit != null)
                    if (
                        cell.Count > 0
                        && unit.BalanceData.UnitType == UnitType.Unit
                        && unit.BalanceData.AttackType != AttackType.Placeholder
                        )
                        result += unit.BalanceData.Size;
            }
            return result;
        }

        protected override void DoApplyBattleResults(long playerId, PrivateProfile privateProfile, BattleResults battleResults, bool wasOnline)
        {
            // Clones keep BattleResults intact when these copies are negated for the defender.
            var grabbedResources = battleResults.GrabbedLoot.Clone();
            var rewardLoot = battleResults.RewardLoot.Clone();
            var leagueBonus = GetLeagueBonus(playerId, battleResults);
            var myResult = battleResults.FindByPlayerId(playerId);
            
            // Defender branch: the profile owner is the raided player.
            if (playerId == EnemyRaidResponse.UserId)
            {
                var fortComponent = privateProfile.GetArmyComponent<FortArmyComponent>();
                if (fortComponent != null)
                {
                    // The fort gets a copy of the surviving army, then fortifications are
                    // regenerated and peasants removed.
                    fortComponent.ArmyContainer = myResult.ArmyAfter.Clone();
                    fortComponent.RegenerateFortifications();
                    fortComponent.RemovePeasants();
                }

                var resourceComponents = new List<ResourceProductionComponent>();
                // Only objects with both a production component and an owner that has a mine with
                // a zone can lose resources.
                foreach (var no in privateProfile.MapManager.NetManagerIndex.NetObjects)
                {
                    var rpc = no.GetComponent<ResourceProductionComponent>();
                    var oc = no.GetComponent<OwnerComponent>();
                    if (rpc != null && oc != null && oc.IsMineWithZone())
                        resourceComponents.Add(rpc);
                }

                // Each grabbed item is drawn from the mines in list order, each giving at most
                // what it holds. Example: 100 gold grabbed, mines holding 60 and 70, collect 60
                // and then 40.
                foreach (var kv in battleResults.GrabbedLoot.Items)
                {
                    var taken = kv.Value;
                    foreach (var rc in resourceComponents)
                    {
                        var toTake = Math.Min(taken, rc.Amount.GetItemCount(kv.Key));
                        var itemStorage = new ItemStorage();
                        itemStorage.SetItemCount(kv.Key, toTake);
                        rc.Collect(itemStorage);
                        taken -= toTake;
                    }
                }

                privateProfile.Spend("rb", battleResults.RewardLoot);

                privateProfile.Counters.DefenceCount += 1;
                // Defence counters: a win counts as online only if the defender was online, and
                // offline defences count for notification.
                if (battleResults.WinnerPlayerId == playerId)
                {
                    privateProfile.Counters.DefenceWonCount += 1;
                    if (wasOnline)
                    {
                        privateProfile.Counters.OnlineDefenceWonCount += 1;
                    }
                }
                if (!wasOnline)
                    privateProfile.Counters.NotifyDefenceCount += 1;

                var armyComponent = privateProfile.GetArmyComponent<FortArmyComponent>();
                var beforeClone = myResult.ArmyBefore.Clone();
                var afterClone = myResult.ArmyAfter.Clone();
                ArmyHelper.ClearPeasants(beforeClone);
                ArmyHelper.ClearPeasants(afterClone);
                // Capacity left after weapons is the base for the share of units lost; peasants
                // were cleared from both copies first. Example: capacity 50 and weapons 10 give
                // 40; losing 30 unit size gives 0.75. With no capacity left, the share stays 0.
                var capacity = ((IArmy)armyComponent).GetArmyCapacity();
                var weaponsSize = ComputeWeaponsSize(beforeClone);
                var darkBalance = capacity - weaponsSize;

                var unitsSize = ComputeUnitsSize(beforeClone);
                var unitsSizeAfter = ComputeUnitsSize(afterClone);
                var lost = unitsSize - unitsSizeAfter;

                decimal resultBalanceValue = 0;
                if (darkBalance > 0)
                    resultBalanceValue = (decimal)lost/(decimal)darkBalance;

                var shieldLength = new TimeSpan(0);
                // The first entry whose key is below the share sets the shield, so list order
                // decides the result.
                for (var i = 0; i < Balance.Balance.CommonBalance.ShieldLengthByKilledArmyPercent.Count; ++i)
                {
                    if (resultBalanceValue > Balance.Balance.CommonBalance.ShieldLengthByKilledArmyPercent[i].Key)
                    {
                        shieldLength = Balance.Balance.CommonBalance.ShieldLengthByKilledArmyPercent[i].Value;
                        break;
                    }
                }

                // A losing defender who earned no shield gets the first minimal length longer than
                // the last guaranteed one, so repeated losses step up. Example: lengths of one,
                // two and four hours after a one-hour shield give two hours. Past the end, the
                // last entry is reused, so the list needs at least one entry. Any other outcome
                // resets the step.
                if (shieldLength.TotalSeconds == 0 && battleResults.WinnerPlayerId != playerId)
                {
                    foreach (var minimalLength in Balance.Balance.CommonBalance.MinimalShieldLengthIfLose)
                    {
                        if ((int)minimalLength.TotalSeconds > privateProfile.LastGuaranteedShieldLength)
                        {
                            shieldLength = minimalLength;
                            break;
                        }
                    }
                    if (shieldLength.TotalSeconds == 0)
                        shieldLength = Balance.Balance.CommonBalance.MinimalShieldLengthIfLose[Balance.Balance.CommonBalance.MinimalShieldLengthIfLose.Count - 1];
                    privateProfile.LastGuaranteedShieldLength = (int)shieldLength.TotalSeconds;
                }
                else
                {
                    privateProfile.LastGuaranteedShieldLength = 0;
                }

                // Deactivation time is absolute, in seconds from now.
                privateProfile.ShieldDeactivationTime = Time.Now.Seconds + (int)shieldLength.TotalSeconds;

                // Negated so the defender's statistics show loot as losses.
                grabbedResources = grabbedResources.Multiply(-1);
                rewardLoot = rewardLoot.Multiply(-1);
            }
            else
            {
                // Attacker branch: the raid army is replaced by the after-battle army object.
                var armyComponent = privateProfile.GetArmyComponent<RaidArmyComponent>();
                armyComponent.ArmyContainer = myResult.ArmyAfter;

                var stolenResources = new ItemStorage();
                stolenResources.Add(battleResults.GrabbedLoot);
                stolenResources.Add(battleResults.RewardLoot);
                privateProfile.Add("rb", stolenResources);
                privateProfile.Counters.GrabbedResources.Add(stolenResources);

                privateProfile.Counters.RaidCount += 1;
                if (battleResults.WinnerPlayerId == playerId)
                {
                    privateProfile.Counters.RaidWonCount += 1;
                }
            }

            // For the defender, ShouldAddLeagueBonus is false, so this bonus is empty.
            privateProfile.Add("rb", leagueBonus);
            privateProfile.AddExp(GetTotalExp(playerId, battleResults));

            var result = battleResults.FindByPlayerId(playerId);
            var statistics = new StatisticsBuilder("btl")
                .Append("t", "r")
                .Append("atk", battleResults.FindEnemyForPlayer(EnemyRaidResponse.UserId).PlayerId)
                .Append("def", EnemyRaidResponse.UserId)
                .Append("rt", GetRaidScore(result.PlayerId, battleResults))
                .Append("ltg", grabbedResources.GetItemCount(CurrencyItem.Gold))
                .Append("lt", new ItemStorage().Add(rewardLoot).Add(grabbedResources).GetItemCount(CurrencyItem.Gold))
                .Append("ll", leagueBonus.GetItemCount(CurrencyItem.Gold))
                .Append("ep",
                    privateProfile.EstimatePower(playerId == EnemyRaidResponse.UserId
                                                     ? ArmyType.Defence
                                                     : ArmyType.Raid).ComputeFinalValue());
            // Complexity is logged only when a level was set; -1 means none.
            if (ComplexityLevel != -1)
                statistics.Append("cx", Complexity);
                
            AppendCommonStatistics(statistics, playerId, privateProfile, battleResults);
            privateProfile.LogStatistics(statistics, false);
        }

        public override bool ShouldBeReplacedByAi(long playerId)
        {
            // Only the defender is AI-controlled.
            return playerId == EnemyRaidResponse.UserId;
        }
    }
}

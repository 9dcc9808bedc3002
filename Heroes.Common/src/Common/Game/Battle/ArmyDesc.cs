/*
 * Builds a numeric snapshot of one side of a battle, for comparing states and for printing how
 * they changed. DescribeArmy walks the player's cells to sum Hp, counts, cooldowns, buff rounds
 * and energy, then walks the enemy's cells to measure progress toward the strategy's priority
 * targets. The Strategy supplies the exponents used to reshape Hp and energy, the cells to leave
 * out and the target weights. Print then lists two snapshots side by side, one field per line.
 */
using System;
using System.Linq;
using MathLib;

using Heroes.Common.Balance;

namespace Heroes.Common.Game.Battle
{
    public class ArmyDesc
    {
        public int UnitsCount;
        public int WeaponsCount;
        public int WallsCount;

        public int UnitsHp;
        public int WeaponsHp;
        public int WallsHp;
        
        /// <summary>
        /// Sums of Hp after GetTransformedHp has reshaped each cell's health by the strategy's
        /// HpFinishOffDegree.
        /// </summary>
        public int UnitsHpTransformed;
        public int WeaponsHpTransformed;
        public int WallsHpTransformed;

        /// <summary>
        /// Sum over energy-capable cells of reshaped energy fraction times health fraction.
        /// </summary>
        public double EnergyAdvantage;
        public int SpellPoints;
        public int CooldownSum;
        /// <summary>
        /// Remaining buff rounds on living cells, counted positive when this player cast the buff
        /// and negative when the other side did.
        /// </summary>
        public int BuffRoundsSum;
        public double StrategyTargetAchieved;
        
        /// <summary>
        /// Share of this side's total original Hp that has been lost, from 0 to 1.
        /// </summary>
        public float BattleProgressInHp;
        public int BattleTurnsCount;

        public int GetTotalHp()
        {
            return UnitsHp + WeaponsHp + WallsHp;
        }

        /// <summary>
        /// Produces one line per field in the form "initial -&gt; current", with no newline after
        /// the last line.
        /// </summary>
        public static string Print(ArmyDesc initial, ArmyDesc current)
        {
            var strDesc = "";
            strDesc += "  BattleProgressInHp          " + initial.BattleProgressInHp + " -> " + current.BattleProgressInHp + "\n";
            strDesc += "  BattleTurnsCount            " + initial.BattleTurnsCount + " -> " + current.BattleTurnsCount + "\n";
            strDesc += "  UnitsCount                  " + initial.UnitsCount + " -> " + current.UnitsCount + "\n";
            strDesc += "  WeaponsCount                " + initial.WeaponsCount + " -> " + current.WeaponsCount + "\n";
            strDesc += "  WallsCount                  " + initial.WallsCount + " -> " + current.WallsCount + "\n";
            // These three "Hp" rows print the transformed sums, not the raw UnitsHp, WeaponsHp and
            // WallsHp.
            strDesc += "  UnitsHp                     " + initial.UnitsHpTransformed + " -> " + current.UnitsHpTransformed + "\n";
            strDesc += "  WeaponsHp                   " + initial.WeaponsHpTransformed + " -> " + current.WeaponsHpTransformed + "\n";
            strDesc += "  WallsHp                     " + initial.WallsHpTransformed + " -> " + current.WallsHpTransformed + "\n";
            strDesc += "  EnergyAdvantage             " + initial.EnergyAdvantage + " -> " + current.EnergyAdvantage + "\n";
            strDesc += "  SpellPoints                 " + initial.SpellPoints + " -> " + current.SpellPoints + "\n";
            strDesc += "  CooldownSum                 " + initial.CooldownSum + " -> " + current.CooldownSum + "\n";
            strDesc += "  BuffRoundsSum               " + initial.BuffRoundsSum + " -> " + current.BuffRoundsSum + "\n";
            strDesc += "  StrategyTargetAchieved      " + initial.StrategyTargetAchieved + " -> " + current.StrategyTargetAchieved + "";
            
            return strDesc;
        }

        /// <summary>
        /// Only cells with Hp above zero add to the counts, Hp sums, cooldowns and buffs. Units,
        /// weapons and fortifications each go to their own fields; a living cell of any other unit
        /// type still adds its cooldown and buffs.
        /// </summary>
        public static ArmyDesc DescribeArmy(PlayerLogic playerLogic, Strategy playerStrategy, PlayerLogic enemyLogic)
        {
            var desc = new ArmyDesc();
            
            desc.BattleTurnsCount = playerLogic.BattleController.FullTurnsCount;

            int totalHpMax = 0;

            for (int i = 0; i < playerLogic.Cells.Length; ++i)
            {
                var cell = playerLogic.Cells[i];
                
                // The maximum is summed over every cell, including dead ones and ones the strategy
                // ignores, so those still count toward the denominator of BattleProgressInHp.
                totalHpMax += cell.OriginalHp;

                if (cell.Hp > 0)
                {
                    // The continue skips the rest of the loop body, so an ignored living cell also
                    // adds nothing to cooldowns, buffs or EnergyAdvantage.
                    if (playerStrategy.IgnoreDestCells != null && playerStrategy.IgnoreDestCells.Contains(cell.CellId))
                        continue;

                    if (cell.Unit.BalanceData.UnitType == UnitType.Unit)
                    {
                        desc.UnitsHp += cell.Hp;
                        desc.UnitsHpTransformed += GetTransformedHp(cell, playerStrategy);
                        ++desc.UnitsCount;
                    }
                    else if (cell.Unit.BalanceData.UnitType == UnitType.Weapon)
                    {
                        desc.WeaponsHp += cell.Hp;
                        desc.WeaponsHpTransformed += GetTransformedHp(cell, playerStrategy);
                        ++desc.WeaponsCount;
                    }
                    else if (cell.Unit.BalanceData.UnitType == UnitType.Fortification)
                    {
                        desc.WallsHp += cell.Hp;
                        desc.WallsHpTransformed += GetTransformedHp(cell, playerStrategy);
                        ++desc.WallsCount;
                    }

                    desc.CooldownSum += cell.Cooldown;

                    for (int j = 0; j < cell.Buffs.Count; ++j)
                    {
                        var buff = cell.Buffs[j];
                        // Example: a buff with 3 rounds left adds 3 if its caster belongs to this
                        // player, otherwise subtracts 3.
                        desc.BuffRoundsSum += buff.RoundLeft * (buff.Caster.PlayerLogic == playerLogic ? 1 : -1);
                    }
                }

                // This runs for dead cells too, but there health is 0, so they add nothing.
                if (cell.Unit != null && cell.Unit.BalanceData.EnergyCapacity > 0)
                {
                    var health = (float)cell.Hp / cell.Unit.BalanceData.Hp;
                    var energy = (float)cell.Energy / cell.Unit.BalanceData.EnergyCapacity;

                    energy = MathLib.Math.FastPow(energy, playerStrategy.EnergyFinishOffDegree);

                    desc.EnergyAdvantage += energy * health;
                }

            }

            // Example: 300 Hp left out of a 1000 maximum gives 1 - 0.3 = 0.7; the clamp keeps the
            // ratio within 0 to 1.
            desc.BattleProgressInHp = 1f - MathLib.Math.Clamp((float)desc.GetTotalHp() / totalHpMax, 0f, 1f);

            for (int i = 0; i < enemyLogic.Cells.Length; ++i)
            {
                var enemyCell = enemyLogic.Cells[i];
                if (playerStrategy.PriorityTargetCell != null && playerStrategy.PriorityTargetCell.ContainsKey(enemyCell.CellId))
                {
                    // Each priority enemy adds its lost-Hp fraction times its weight: an enemy at
                    // 40 of 100 Hp with weight 2 adds 0.6 * 2 = 1.2.
                    desc.StrategyTargetAchieved += (1f - (float)enemyCell.Hp / enemyCell.Unit.BalanceData.Hp)
                        * playerStrategy.PriorityTargetCell[enemyCell.CellId];
                }
            }

            // This is the player's SpellPoints value at the moment of the snapshot, not a sum over
            // cells.
            desc.SpellPoints += playerLogic.SpellPoints;

            return desc;
        }

        /// <summary>
        /// Reshapes a cell's health fraction (Hp over the unit's balance Hp) with FastPow and
        /// HpFinishOffDegree, then scales it back to the unit's balance Hp.
        /// </summary>
        public static int GetTransformedHp(BattleCell cell, Strategy strategy)
        {
            var health = (float)cell.Hp / cell.Unit.BalanceData.Hp;

            health = (float)MathLib.Math.FastPow(health, strategy.HpFinishOffDegree);

            // The cast to int truncates toward zero, so fractional Hp is dropped for each cell
            // before summing.
            return (int)(cell.Unit.BalanceData.Hp * health);
        }
    }
}

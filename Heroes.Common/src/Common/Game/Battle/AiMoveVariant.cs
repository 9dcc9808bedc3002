/*
 * Describes one candidate AI action (a source cell, an optional skill and a target cell), scores
 * it and turns it into a battle command. ComputeImpact gives a decimal score from the skill's
 * computed impact, or from the target's attack amount for a plain attack, and adds a large offset
 * when the source is a spell cell. ToBattleCmd maps the same three inputs to a spell cast, an
 * ability use, a primary action or a hold turn. Both methods read only the three properties set in
 * the constructor.
 */
using System;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Operations;

namespace Heroes.Common.Game.Battle
{
    public class AiMoveVariant
    {
        public IBattleCell SrcCell
        {
            get;
            private set;
        }

        public UnitSkill SrcSkill
        {
            get;
            private set;
        }

        public BattleCell TargetCell
        {
            get;
            private set;
        }

        /// <summary>
        /// A null skill makes this a primary action (a plain attack); a null source makes
        /// ToBattleCmd produce a hold turn.
        /// </summary>
        public AiMoveVariant(IBattleCell src, UnitSkill skill, BattleCell target)
        {
            SrcCell = src;
            SrcSkill = skill;
            TargetCell = target;
        }
        
        /// <summary>
        /// Scores the move. The result also depends on the current Hp values of the target cell, so
        /// the same variant can score differently as the battle changes.
        /// </summary>
        public decimal ComputeImpact()
        {
            decimal power = 0;
            if (TargetCell == null)
            {
                // With no target there is nothing to measure, so every targetless variant gets the
                // same fixed score of 1.
                return 1;
            }
            if (SrcSkill != null)
            {
                // Modifiers are tried in enum declaration order; each pass overwrites power, and
                // the first non-zero value stops the loop, so a skill is scored by only one of its
                // modifier kinds.
                foreach (var type in Enum.GetValues(typeof(SpecialModifer)).Cast<SpecialModifer>())
                {
                    power = SrcSkill.ComputeImpact(SrcCell, TargetCell, type);
                    if (type == SpecialModifer.Heal)
                    {
                        var maxHp = TargetCell.OriginalHp;
                        // Healing counts only up to the target's missing Hp: with OriginalHp 100,
                        // Hp 70 and a raw heal of 50, power becomes 30.
                        power = System.Math.Min(power, maxHp - TargetCell.Hp);
                    }
                    else if (type == SpecialModifer.MagicDamage)
                    {
                        // Magic damage counts only up to the target's remaining Hp, so overkill
                        // adds nothing.
                        power = System.Math.Min(power, TargetCell.Hp);
                    }
                    if (power != 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                // A plain attack is scored from the target cell's AttackAmount, with a floor of 1.
                power = System.Math.Max(1, TargetCell.AttackAmount);
                if (TargetCell.Unit.BalanceData.UnitType == UnitType.Weapon)
                {
                    // Decimal division keeps the fraction, so an AttackAmount of 15 on a weapon
                    // target scores 1.5.
                    power = power / 10;
                }
            }
            if (SrcCell != null && SrcCell is SpellCell)
            {
                // Any move whose source is a SpellCell gets 1,000,000 added on top of whatever was
                // computed above.
                power += 1000000;
            }
            return power;
        }

        /// <summary>
        /// Picks the command type in this order: spell cast for a spell unit, then ability use if a
        /// skill is set, then primary action; a null source gives a hold turn.
        /// </summary>
        public BattleCmdBase ToBattleCmd()
        {
            if (SrcCell != null)
            {
                // Get BattleCmds
                if (SrcCell.Unit.BalanceData.UnitType == UnitType.Spell)
                {
                    return new BattleCmdSpellCast
                    {
                        Spell = SrcCell.Unit,
                        DestCell = TargetCell.CellId,
                        DestPlayerId = TargetCell.PlayerLogic.Player.PlayerId
                    };
                }

                // Any source that is not a spell must be a BattleCell here, or this cast throws.
                var unitCell = (BattleCell)SrcCell;
                if (SrcSkill != null)
                {
                    // AbilityId is the position of the skill in the unit's Skills array;
                    // Array.IndexOf gives -1 if the skill is not in that array.
                    return new BattleCmdAbilityUsage
                    {
                        SrcCell = unitCell.CellId,
                        DestPlayerId = TargetCell.PlayerLogic.Player.PlayerId,
                        DestCell = TargetCell.CellId,
                        AbilityId =  Array.IndexOf(unitCell.Unit.BalanceData.Skills, SrcSkill)
                    };
                }
                return new BattleCmdPrimaryAction
                {
                    SrcCell = unitCell.CellId,
                    DestPlayerId = TargetCell.PlayerLogic.Player.PlayerId,
                    DestCell = TargetCell.CellId
                };
            }
            // A variant with no source cell stands for passing the turn.
            return new BattleCmdHoldTurn();
        }
    }
}

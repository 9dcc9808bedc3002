/*
 * Describes one hit on one battle cell and applies it. Applying changes energy and HP, sets a
 * blind-removal flag when an enemy deals damage, posts a quest HpChanged message and can apply the
 * source skill's buffs. DamageGroup holds these items with the shared source, and each item's
 * Apply reads that group.
 */
using Heroes.Common.Balance;
using Heroes.Common.Game.QuestConditions;
using MathLib;

namespace Heroes.Common.Game.Battle {
    public class DamageData {
        public BattleCell DestCell;
        public int Damage;
        public int EnergyChange;
        public float Order;
        public bool ApplyBuffs;
        public bool PlayRessurectAnim;
        public bool PlayDamageAnim = true;

        public void Apply(DamageGroup grp)
        {
            DestCell.ChangeEnergy(EnergyChange);
            // HP is sampled after the energy change but before the damage, so the quest message
            // reports the HP swing this hit caused.
            var beforeHp = DestCell.Hp;
            DestCell.ChangeHp(-Damage);
            // Only positive damage from another player's cell sets the flag. PlayerLogic.AfterCmd
            // later calls TryRemoveBlindEffect on every cell.
            if (Damage > 0 && grp.SrcCell.PlayerLogic != DestCell.PlayerLogic) {
                DestCell.RemoveBlind = true;
            }

            if (DestCell.PlayerLogic.BattleController.QuestMessages != null && DestCell.Unit != null) {
                var message = new QuestConditions.QuestMessages.HpChanged() {
                    SrcPlayerId = grp.SrcCell.PlayerLogic.Player.PlayerId,
                    DestPlayerId = DestCell.PlayerLogic.Player.PlayerId,
                    SrcUnit = grp.SrcCell.Unit.BalanceData,
                    DestUnit = DestCell.Unit.BalanceData,
                    HpBefore = beforeHp,
                    HpAfter = DestCell.Hp
                };
                // When a buff caster is recorded, the hit is credited to it rather than to the
                // source cell.
                if (grp.BuffCasterCell != null)
                {
					message.SrcPlayerId = grp.BuffCasterCell.PlayerLogic.Player.PlayerId;
					message.SrcUnit = grp.BuffCasterCell.Unit.BalanceData;
                }
                DestCell.PlayerLogic.BattleController.QuestMessages.Add(message);
            }

            // Buffs go through the destination owner's PlayerLogic, which may replace the cell
            // when the skill spawns a unit.
            if (ApplyBuffs) {
                DestCell.PlayerLogic.ApplySkillToCell(grp.SrcCell, grp.SrcCellSkill, DestCell);
            }
        }
    }
}

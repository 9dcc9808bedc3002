/*
 * Bundles everything one action does: the source cell and skill, the source's own HP and energy
 * changes, an optional absorber hit and the list of per-target hits. ApplySrc applies only the
 * source's own changes and skips zero values.
 */
using System.Collections.Generic;

using Heroes.Common.Balance;

namespace Heroes.Common.Game.Battle {
    public class DamageGroup {
        public IBattleCell SrcCell;
        public UnitSkill SrcCellSkill;
        public int SrcCellHpChange;
        public int SrcCellEnergyChange;

        public IBattleCell BuffCasterCell;
        public UnitSkill BuffCasterSkill;

        public IBattleCell SrcBuff;

        public List<DamageData> DamageList;
        public DamageData Absorber;
        public bool CriticalStrike;

        public bool CounterStrike;

        public void ApplySrc() {
            if (SrcCellHpChange != 0) {
                SrcCell.ChangeHp(SrcCellHpChange);
            }
            if (SrcCellEnergyChange != 0) {
                SrcCell.ChangeEnergy(SrcCellEnergyChange);
            }
        }
    }
}

/*
 * Adapts a spell unit to IBattleCell so a spell can act as a damage source. It has no HP, energy
 * or cooldown, is never invisible, ignores HP and energy changes and takes its stats from the
 * unit's balance data.
 */
using Heroes.Common.Balance;

namespace Heroes.Common.Game.Battle {
    public class SpellCell : IBattleCell {
        PlayerLogic _playerLogic;
        Unit _unit;

        public SpellCell(PlayerLogic playerLogic, Unit unit) {
            _playerLogic = playerLogic;
            _unit = unit;
        }

        /// <summary>
        /// The clone is bound to the given PlayerLogic, and its ResurrectUsedCount starts at 0
        /// instead of being copied.
        /// </summary>
        public SpellCell Clone(PlayerLogic playerLogic) {
            return new SpellCell(playerLogic, _unit);
        }

        /// <summary>
        /// Changes are ignored, so DamageGroup.ApplySrc has no effect when a spell is the source.
        /// </summary>
        public void ChangeEnergy(int energy) {}

        public void ChangeHp(int energy) {}

        public int Cooldown {
            get {
                return 0;
            }
        }

        public PlayerLogic PlayerLogic {
            get {
                return _playerLogic;
            }
        }

        public Unit Unit {
            get {
                return _unit;
            }
        }

        public UnitStats CurrentStats {
            get {
                return _unit.BalanceData.Stats;
            }
        }

        public int ResurrectUsedCount {get; set;}

        public bool Invisible {
            get {
                return false;
            }
        }

        public int Energy {
            get {
                return 0;
            }
        }

        public int Hp {
            get {
                return 0;
            }
        }

        /// <summary>
        /// Костыльно. _unit.BalanceData.Id + 1000000 - что бы не было конфликтов с обычными cell id.
        /// </summary>
        public int CellId {
            get {
                return _unit.BalanceData.Id + 1000000;
            }
        }
    }
}

/*
 * Applies damage immediately with no presentation; every other hook is empty, and the coroutine
 * hooks return null.
 */
using System.Collections;
using System.Collections.Generic;

using Heroes.Common.Balance;
using Heroes.Common.Operations;

namespace Heroes.Common.Game.Battle {
    public class ServerBattleCallback : IBattleCallback {
        private BattleController _battleController;

        public ServerBattleCallback(BattleController controller) {
            _battleController = controller;
        }

        public void BeginOfCmd(IOperation cmd) {}

        public IEnumerator RecieveDamage(DamageGroup damageGroup)
        {
            // The order is the source's own changes, then the absorber's hit, then each target in
            // list order.
            damageGroup.ApplySrc();
            if (damageGroup.Absorber != null) {
                damageGroup.Absorber.Apply(damageGroup);
            }
            foreach (var d in damageGroup.DamageList) {
                d.Apply(damageGroup);
            }
            return null;
        }

        public IEnumerator SpellCastFailed(SpellCell srcCell, BattleCell destCell) {
            return null;
        }

        public void EndOfCmd() {}

        public void BeginOfTurn() {}

        public void SpawnUnit(BattleCell cell) {}
    }
}

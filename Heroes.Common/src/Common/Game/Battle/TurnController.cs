/*
 * Tracks whose turn it is as an index into the controller's player list and owns the one-round
 * shield skill used for holding a turn. Init must run after the players are in the controller's
 * list. NextTurn then alternates strictly between indices 0 and 1.
 */
using Heroes.Common.Balance;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Operations;
using MathLib;

namespace Heroes.Common.Game.Battle {
    class TurnController {
        int _currentPlayer; // from _battleController.Players
        BattleController _battleCtrl;

        /// <summary>
        /// тот кто действует первым, применяется до и при создании группы (так как в группе OnInit будет вызван на всех игроков)
        /// </summary>
        PlayerLogic _priorityPlayer;

        /// <summary>
        /// применяется до и при создании группы (применяется в процессе создания группы)
        /// </summary>
        UnitSkill _holdTurnBuff;

        public TurnController(BattleController battleCtrl) {
            // The hold-turn skill has a single effect: a shield whose impact comes from the
            // HoldTurnShield balance value, lasting one round.
            _holdTurnBuff = new UnitSkill();

            var effect = new SkillEffect();
            effect.SpecialModifer = SpecialModifer.Shield;
            effect.Impact = Balance.Balance.UnitsBalance.HoldTurnShield;
            _holdTurnBuff.Effects = new[] {effect};
            _holdTurnBuff.Rounds = 1;

            _battleCtrl = battleCtrl;
        }

        TurnController() {}

        public void Init(PlayerLogic priorityPlayer) {
            _priorityPlayer = priorityPlayer;
            // If the priority player is not found, _currentPlayer keeps its previous value.
            for (var i = 0; i < _battleCtrl.Players.Count; i++) {
                if (_battleCtrl.Players[i] == _priorityPlayer) {
                    _currentPlayer = i;
                    break;
                }
            }
        }

        public void LoadFrom(TurnController turnCtrl) {
            // The skill object itself is reused. The priority player is looked up by id in this
            // controller, so it points at this battle's PlayerLogic, not the source's.
            _holdTurnBuff = turnCtrl._holdTurnBuff;
            _currentPlayer = turnCtrl._currentPlayer;
            _priorityPlayer = _battleCtrl.FindPlayer(turnCtrl._priorityPlayer.Player.PlayerId);
        }

        public UnitSkill HoldTurnSkill {
            get {
                return _holdTurnBuff;
            }
        }

        public PlayerLogic PriorityPlayer {
            get {
                return _priorityPlayer;
            }
        }

        public PlayerLogic CurrentTurn {
            get {
                return _battleCtrl.Players[_currentPlayer];
            }
        }

        public void NextTurn() {
            // Any index other than 0 goes to 0, so only two players take turns.
            if (_currentPlayer == 0) {
                _currentPlayer = 1;
            } else {
                _currentPlayer = 0;
            }
        }
    }
}

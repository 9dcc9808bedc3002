/*
 * Holds one player's side of a battle: BattleCells indexed by slot id, spell cells keyed by spell
 * balance id, the per-turn spell allowance and spell points, donated-unit usage, looted gold and
 * the player's network state. A live instance is built from a BattlePlayer. A copy is built with
 * the parameterless constructor; LoadFrom then copies the state, and FinishCloning binds it to the
 * new BattleController, which LoadFrom leaves unset. ProcessTurnEnd runs at turn ends and AfterCmd
 * after each command, while DamageData calls back into ApplySkillToCell for buffs and spawns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Heroes.Common.Balance;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using MathLib;
using Math = System.Math;

namespace Heroes.Common.Game.Battle {
    public class PlayerLogic {
        private BattleController _battleController;

        private BattlePlayer _player;

        private int _lootGold;

        /// <summary>
        /// Index equals cell id and length equals the balance slot count. CreateCell may replace an
        /// entry with a fresh cell.
        /// </summary>
        private BattleCell[] _cells;

        private Dictionary<int, SpellCell> _spellCells;

        /// <summary>
        /// Reset to 1 in ProcessTurnEnd and decremented by OnSpellCasted, so it counts the spells
        /// left this turn.
        /// </summary>
        private int _spellsAvailable;

        /// <summary>
        /// Starts at the hero's mana skill level, or 0 without a hero, and drops by each cast
        /// spell's Size.
        /// </summary>
        private int _spellPoints;

        private bool _isCriticalStrikeDisabled;

        private BattleCmdNetworkState _networkState;

        /// <summary>
        /// Both map a unit balance id to the number of times that unit was used.
        /// </summary>
        private Dictionary<int, int> _spellsUsed;
        private Dictionary<int, int> _donateUsed;

        /// <summary>
        /// Created lazily on the first subscription. The network state setter raises it only when
        /// it exists.
        /// </summary>
        private WeakEvent<BattleCmdNetworkState> _playerNetworkStateEvent;

        public PlayerLogic(BattleController ctrl, BattlePlayer player) {
            // Set through the property before anything can subscribe, so no event fires here.
            PlayerNetworkState = BattleCmdNetworkState.CreateDisconnectedState(player.PlayerId);

            _battleController = ctrl;
            _player = player;
            _cells = new BattleCell[Balance.Balance.ArmySlotsBalance.Cells.Count];
            _lootGold = 0;
            _spellsAvailable = 1;
            _spellsUsed = new Dictionary<int, int>();
            _donateUsed = new Dictionary<int, int>();

            if (player.Hero != null) {
                _spellPoints = player.Hero.GetSkillLevel("mana");
            } else {
                _spellPoints = 0;
            }

            // устанавливаем клетки
            for (var i = 0; i < Balance.Balance.ArmySlotsBalance.Cells.Count; i++) {
                var c = new BattleCell(i, this);
                _cells[i] = c;

                // Cells are seeded from the original army. An item that is not a Unit arrives as
                // null.
                var cd = player.OriginalArmy.GetCellData(i);
                c.SetUnitInCell(cd.Item as Unit, cd.Count, false);
            }

            _spellCells = new Dictionary<int, SpellCell>();
            if (player.AvailableUnits != null) {
                foreach (var item in player.AvailableUnits) {
                    // Only units whose type is exactly Spell get a spell cell. Dictionary.Add
                    // throws if two available units share a balance id.
                    if (item.BalanceData.UnitType == UnitType.Spell) {
                        _spellCells.Add(item.BalanceData.Id, new SpellCell(this, item));
                    }
                }
            }

            _isCriticalStrikeDisabled = ctrl.BattleType.IsCriticalStrikeDisabled(player.PlayerId);

            if (_player.Hero != null) {
                // Weapon control needs artillery skill level 3 or more.
                CanControlWeapons = _player.Hero.GetSkillLevel("artillery") >= 3;
                HeroCriticalStrikeProbability = Balance.Balance.SkillBalance.GetData("critical_strike_probability").GetEffect<decimal>(_player.Hero);
                HeroAdvancedHealing = Balance.Balance.SkillBalance.GetData("advanced_healing").GetEffect<decimal>(_player.Hero);
            } else {
                CanControlWeapons = false;
                HeroCriticalStrikeProbability = decimal.Zero;
                HeroAdvancedHealing = decimal.Zero;
            }

        }

        /// <summary>
        /// Builds placeholder cells for LoadFrom to overwrite. _spellCells and the controller stay
        /// null until LoadFrom and FinishCloning run.
        /// </summary>
        public PlayerLogic() {
            _cells = new BattleCell[Balance.Balance.ArmySlotsBalance.Cells.Count];
            for (var i = 0; i < Balance.Balance.ArmySlotsBalance.Cells.Count; i++) {
                _cells[i] = new BattleCell(this);
            }
        }

        public void LoadFrom(PlayerLogic playerLogic) {
            _player = playerLogic._player;
            _lootGold = playerLogic._lootGold;
            for (var i = 0; i < playerLogic._cells.Length; i++) {
                _cells[i].LoadFrom(playerLogic._cells[i]);
            }

            // Spell cells are cloned only on the first load, and later loads into the same
            // instance keep that set.
            if (_spellCells == null) {
                _spellCells = new Dictionary<int, SpellCell>(playerLogic._spellCells.Count);
                foreach (var kv in playerLogic._spellCells) {
                    _spellCells.Add(kv.Key, kv.Value.Clone(this));
                }
            }

            _spellsAvailable = playerLogic._spellsAvailable;
            _spellPoints = playerLogic._spellPoints;
            _isCriticalStrikeDisabled = playerLogic._isCriticalStrikeDisabled;

            // The network state is copied into a new object, so the copy does not share it with
            // the source.
            _networkState = new BattleCmdNetworkState();
            _networkState.LoadFrom(playerLogic._networkState);

            State = playerLogic.State;
            DonatedUnitsUsed = playerLogic.DonatedUnitsUsed;
            TurnsToAllowDonateUse = playerLogic.TurnsToAllowDonateUse;
            TurnsToActivateHoldTurn = playerLogic.TurnsToActivateHoldTurn;
            CanControlWeapons = playerLogic.CanControlWeapons;
            HeroCriticalStrikeProbability = playerLogic.HeroCriticalStrikeProbability;
            HeroAdvancedHealing = playerLogic.HeroAdvancedHealing;
            IsWeaponsUsedThisTurn = playerLogic.IsWeaponsUsedThisTurn;

            CopyDict(ref _spellsUsed, playerLogic._spellsUsed);
            CopyDict(ref _donateUsed, playerLogic._donateUsed);
        }

        /// <summary>
        /// Reuses the target dictionary when it exists, clearing it first, so it ends up holding
        /// exactly the source's entries.
        /// </summary>
        void CopyDict(ref Dictionary<int, int> outDict, Dictionary<int, int> inDict) {
            if (outDict == null) {
                outDict = new Dictionary<int, int>();
            } else {
                outDict.Clear();
            }

            foreach (var kv in inDict) {
                outDict.Add(kv.Key, kv.Value);
            }
        }

        public void FinishCloning(BattleController ctrl) {
			_battleController = ctrl;

			for (var i = 0; i < _cells.Length; i++) {
				_cells[i].FinishCloning();
			}
        }

        public BattleCell[] Cells {
            get {
                return _cells;
            }
        }

        public int CellsCount {
            get {
                return _cells.Length;
            }
        }

        public Dictionary<int, SpellCell> SpellCells {
            get {
                return _spellCells;
            }
        }

        public int LootGold {
            get {
                return _lootGold;
            }
        }

        public int SpellsAvailable {
            get {
                return _spellsAvailable;
            }
        }

        public int SpellPoints {
            get {
                return _spellPoints;
            }
            set {
                _spellPoints = value;
            }
        }

        public bool IsCriticalStrikeDisabled {
            get {
                return _isCriticalStrikeDisabled;
            }
        }

        public BattleController BattleController {
            get {
                return _battleController;
            }
        }

        public BattlePlayer Player {
            get {
                return _player;
            }
        }

        public GameState State {get; set;}

        public int DonatedUnitsUsed {get; private set;}

        public int TurnsToAllowDonateUse {get; private set;}

        public Dictionary<int, int> SpellsUsed {
            get {
                return _spellsUsed;
            }
        }

        public Dictionary<int, int> DonateUsed {
            get {
                return _donateUsed;
            }
        }

        public int ComputeDonateUsedSize() {
            // Weights each donated unit by its balance Size. Two uses of a size 3 unit plus one
            // use of a size 1 unit give 7.
            return DonateUsed.Sum(x => Balance.Balance.UnitsBalance.GetData(x.Key).Size * x.Value);
        }

        public void OnDonatedUnitUsed(Unit unit) {
            ++DonatedUnitsUsed;

            int count;
            // TryGetValue leaves count at 0 on a unit's first use.
            DonateUsed.TryGetValue(unit.BalanceData.Id, out count);
            DonateUsed[unit.BalanceData.Id] = count + 1;
        }

        public void OnSpellCasted(Unit spell) {
            --_spellsAvailable;
            // Example: with 5 spell points, casting a size 2 spell leaves 3 points and no spells
            // left this turn.
            _spellPoints -= spell.BalanceData.Size;

            int count;
            SpellsUsed.TryGetValue(spell.BalanceData.Id, out count);
            SpellsUsed[spell.BalanceData.Id] = count + 1;
        }

        public int TurnsToActivateHoldTurn {get; set;}

        public BattleCell GetCell(int id) {
            // Ids outside the array give null rather than throwing.
            if (id < 0 || id >= _cells.Length) {
                return null;
            }
            return _cells[id];
        }

        public SpellCell GetSpellCell(Unit spell) {
            SpellCell res;
            if (_spellCells.TryGetValue(spell.BalanceData.Id, out res)) {
                return res;
            }
            return null;
        }

        public BattleCmdNetworkState PlayerNetworkState {
            get {
                return _networkState;
            }
            // Every assignment raises the event with the new state, even when the value did not
            // change.
            set {
                _networkState = value;
                if (_playerNetworkStateEvent != null) {
                    _playerNetworkStateEvent.Raise(_networkState);
                }
            }
        }

        public event WeakEvent<BattleCmdNetworkState>.EventDelegate PlayerNetworkStateEvent
        {
            add {
                if (_playerNetworkStateEvent == null) {
                    _playerNetworkStateEvent = new WeakEvent<BattleCmdNetworkState>();
                }
                _playerNetworkStateEvent.Add(value);
            }
            remove {
                _playerNetworkStateEvent.Remove(value);
            }
        }

        public BattleCell GetCell(Vector2di coord) {
            // Maps a board coordinate to a slot through balance data. Unknown coordinates or ids
            // outside the array give null.
            var cd = Balance.Balance.ArmySlotsBalance.GetData(coord);
            if (cd == null) {
                return null;
            }
            if (cd.Id < 0 || cd.Id >= _cells.Length) {
                return null;
            }
            return _cells[cd.Id];
        }

        public decimal HeroCriticalStrikeProbability {get; private set;}

        public decimal HeroAdvancedHealing {get; private set;} // процент хилки отрядом

        public bool CanControlWeapons {get; set;}

        public bool IsWeaponsUsedThisTurn {get; set;}

        public ArmySquad GetArmyAfterBattle() {
            var result = new ArmySquad();
            for (var i = 0; i < _cells.Length; i++) {
                var c = _cells[i];
                // Spawned and donated units are left out of the resulting squad. Every other cell
                // keeps its unit, with Count 1 if alive and 0 if dead.
                if (c.IsSpawnedOrDonated) {
                    continue;
                }
                result.SetCellData(c.CellId, new BuildQueueElem() {
                    Item = c.Unit,
                    Count = c.Hp > 0 ? 1 : 0
                });
            }
            return result;
        }

        public bool IsAlive() {
            // A player who is not Playing is never alive. While armies are still being chosen,
            // every playing player counts as alive.
            if (State != GameState.Playing) {
                return false;
            }
            if (_battleController.NeedChooseArmy) {
                return true;
            }
            var res = false;
            for (var i = 0; i < _cells.Length; i++) {
                var c = _cells[i];
                // Only a living cell whose type is exactly Unit and which can attack keeps the
                // player alive, so weapons or spells alone do not.
                if (c.Unit != null && c.Hp > 0 && c.AttackAmount > 0 && c.Unit.BalanceData.UnitType == UnitType.Unit) {
                    res = true;
                    break;
                }
            }
            return res;
        }

        public void LootEnemy(PlayerLogic enemyPlayer) {
            // Looting is skipped entirely during AI performance computation.
            if (_battleController.EnableMaximumPerformanceForAiComputation) {
                return;
            }

            if (enemyPlayer.Player.GrabbableLoot != null) {
                var avaliable = enemyPlayer.Player.GrabbableLoot.GetItemCount(CurrencyItem.Gold);
                // Gold already taken is subtracted so the running total stays within the enemy's
                // grabbable gold.
                avaliable -= _lootGold;
                var potential = 0;
                for (var i = 0; i < _cells.Length; i++) {
                    var c = _cells[i];
                    if (c.Unit != null && c.Hp > 0) {
                        potential += c.Unit.BalanceData.Loot;
                    }
                }
                if (_player.Hero != null) {
                    // The additional_loot effect scales the potential, and the cast truncates
                    // toward zero.
                    potential = (int)(potential * (1.0m + Balance.Balance.SkillBalance.GetData("additional_loot").GetEffect<decimal>(_player.Hero)));
                }
                // Example: the enemy holds 1000 and 900 is already looted, so living units
                // carrying 150 loot add only 100, for a total of 1000.
                _lootGold += Math.Min(potential, avaliable);
            }
        }

        public void ProcessTurnEnd() {
            // Any donated use this turn blocks further donated use, and nothing here lowers
            // TurnsToAllowDonateUse again.
            if (DonatedUnitsUsed > 0) {
                TurnsToAllowDonateUse = int.MaxValue; // пока запрет использования
                DonatedUnitsUsed = 0;
            }

            _spellsAvailable = 1;
            // The hold-turn countdown never goes below zero.
            TurnsToActivateHoldTurn = Math.Max(0, TurnsToActivateHoldTurn - 1);

            // The weapons-used flag is cleared only for a player who is not the active player when
            // the turn ends.
            if (_battleController.ActivePlayer != this) {
                IsWeaponsUsedThisTurn = false;
            }

            for (var i = 0; i < _cells.Length; i++) {
                _cells[i].ProcessTurnEnd();
            }
        }

        /// <summary>
        /// Вызывается после каждой команды
        /// </summary>
        public void AfterCmd() {
            // Lets each cell drop blindness that DamageData.Apply flagged when an enemy damaged
            // it.
            for (var i = 0; i < _cells.Length; i++) {
                _cells[i].TryRemoveBlindEffect();
            }
        }

        /// <summary>
        /// There is no bounds check, so an id outside the array throws. The old cell object is
        /// dropped, and references to it held elsewhere no longer match the array.
        /// </summary>
        public BattleCell CreateCell(int cellId) {
            var cell = new BattleCell(cellId, this);
            _cells[cellId] = cell; // игрок может призвать юнита где угодно
            return cell;
        }

        public void ApplySkillToCell(IBattleCell casterCell, UnitSkill skill, BattleCell destCell) {
            for (var i = 0; i < skill.Effects.Length; i++) {
                var e = skill.Effects[i];
                // Each spawn effect replaces the destination with a new cell holding the spawned
                // unit, with HP set from the effect's impact truncated to int. With several spawn
                // effects, the last one stays.
                if (!string.IsNullOrEmpty(e.SpawnUnit)) {
                    destCell = CreateCell(destCell.CellId); // при призыве юнита пересоздается новая клетка
                    destCell.SetUnitInCell(new Unit(e.SpawnUnit), 1, true);
                    destCell.SetOriginalHp((int)e.ComputeImpact(casterCell, destCell));
                }
            }
            // The buff lands on the final destination, which is the spawned cell when one was
            // created.
            destCell.ApplyBuff(casterCell, skill);
        }

        public int GetMaxArmySize() {
            // Requires a hero, whose hero_army_size skill level is the capacity.
            return _player.Hero.GetSkillLevel("hero_army_size");
        }

        public int GetCurArmySize() {
            return ArmyHelper.GetArmySize(_player.OriginalArmy);
        }

        public bool HasSlotsToSetUnits() {
            // Example: capacity 10 with 8 used leaves 2, so an empty cell matching a size 2 unit
            // gives true, while one matching only size 3 units does not.
            var canSetSize = GetMaxArmySize() - GetCurArmySize();
            for (var i = 0; i < _cells.Length; i++) {
                var c = _cells[i];
                // Only cells with zero HP are candidates, and a unit fits only where its slot type
                // equals the cell's slot type exactly.
                if (c.Hp == 0) {
                    foreach (var u in _player.AvailableUnits) {
                        if (u.BalanceData.SlotType == c.SlotBalance.Type) {
                            if (canSetSize >= u.BalanceData.Size) {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}

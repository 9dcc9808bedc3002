/*
 * Holds the battle state of one army slot: the unit placed there, its hit points, energy,
 * cooldown, buffs and a lazily rebuilt set of current stats. Current stats start from the unit's
 * balance stats, then take in the rage boost, NearMe skills of living neighbour cells, each buff
 * in list order, and a ranged repeat-target rule. Changes that affect them set a dirty flag, and
 * CurrentStats rebuilds on the next read. Each attack runs between BeginOfMove and EndOfMove, and
 * ProcessTurnEnd then expires buffs and counts the cooldown down. LoadFrom copies another cell's
 * state, and FinishCloning then rebinds its cell references through the owning battle controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Heroes.Common.Balance;

namespace Heroes.Common.Game.Battle
{
	public class BattleCell : IBattleCell
    {
        public event Action OnCooldownChanged;
		public event Action OnHpChanged;
		public event Action OnEnergyChanged;
		public event Action OnBuffsChanged;
		public event Action OnInvisibilityChanged;

        /// <summary>
        /// Cap for healing in ChangeHp; SetOriginalHp sets it together with the current HP.
        /// </summary>
        private int _originalHp;
		private int _hp;
		private int _cooldown;
		/// <summary>
		/// Set when EndOfMove assigns a fresh cooldown, so that the same turn's ProcessTurnEnd
		/// skips its one-step decrement.
		/// </summary>
		private bool _cooldownSettedThisTurn;
		private int _energy;
		private ArmySlotsBalance.Data _slotBalance;
		private PlayerLogic _playerLogic;
		private Unit _unit;
		private BattleCell _lastAttackedCell;
		/// <summary>
		/// Zero on the first attack at a new target and one higher for each further attack in a row
		/// at that same cell.
		/// </summary>
		private int _sameCellAttackCount;
		private bool _isSpawnedOrDonated;
		/// <summary>
		/// Incremented by BeginOfMove and reset to zero in ProcessTurnEnd; TargetsLeft is derived
		/// from it.
		/// </summary>
		private int _targetsUsed;
		private List<Buff> _buffs;
        private UnitStats _currentStats;
		/// <summary>
		/// Dirty flag read by ValidateCurrentStats; setting it costs nothing until CurrentStats is
		/// next read.
		/// </summary>
		private bool _currentStatsInvalidated;

		/// <summary>
		/// Taken from the hero's attack skill in SetUnitInCell, and 0 when there is no unit, no
		/// hero or no such skill.
		/// </summary>
		public decimal HeroAttackModifier { get; private set; }

        public decimal HeroDefenceModifier { get; private set; }

        /// <summary>
        /// Added to both damage bounds when stats are rebuilt; ApplyBuff sets it equal to the HP
        /// that rage costs.
        /// </summary>
        public int RageDamageBoost { get; set; }

        public int ResurrectUsedCount { get; set; }

		public bool RemoveBlind { get; set; }

		public bool Invisible { get; set; }

        public ArmySlotsBalance.Data SlotBalance
		{
            get { return _slotBalance; } 
        }

        public int CellId
		{
			get { return _slotBalance.Id; }
		}

		public int OriginalHp { get { return _originalHp; } }

		public int Hp { get { return _hp; } }

        /// <summary>
        /// Integer midpoint of the base balance damage, not of current stats: DamageMin 3 and
        /// DamageMax 8 give 5.
        /// </summary>
        public int AttackAmount { get { return (Unit.BalanceData.Stats.DamageMax + Unit.BalanceData.Stats.DamageMin) / 2; } }

        public int Cooldown { get { return _cooldown; } }

		public bool CooldownSettedThisTurn { get { return _cooldownSettedThisTurn; } }

		public int Energy { get { return _energy; } }

		/// <summary>
		/// A TargetsCount of 0 or less still allows one target. TargetsCount 2 with 1 used leaves
		/// 1, and 3 used is clamped to 0.
		/// </summary>
		public int TargetsLeft { get { return Math.Max(0, Math.Max(Unit.BalanceData.TargetsCount, 1) - _targetsUsed); } }

		public bool IsSpawnedOrDonated { get { return _isSpawnedOrDonated; } }

		public Unit Unit { get { return _unit; } }

		public PlayerLogic PlayerLogic { get { return _playerLogic; } }

		/// <summary>
		/// When _buffs is null, the shared static empty list is returned, so anything added to it
		/// would be seen by every such cell.
		/// </summary>
		public List<Buff> Buffs { get { return (_buffs == null) ? _emptyList : _buffs; } }
        public int BuffsCount { get { return _buffs == null ? 0 : _buffs.Count; } }

		/// <summary>
		/// Rebuilds the stats first if they are dirty, so every read sees all current auras and
		/// buffs.
		/// </summary>
		public UnitStats CurrentStats
        {
            get
            {
				ValidateCurrentStats();
                return _currentStats;
            }
        }

		/// <summary>
		/// Looks up the slot's balance data by cell id. CellId, neighbour lookups and the stat
		/// rebuild depend on it.
		/// </summary>
		public BattleCell(int cellId, PlayerLogic playerLogic)
        {
			_buffs = new List<Buff>();
			_slotBalance = Balance.Balance.ArmySlotsBalance.GetData(cellId);
			_playerLogic = playerLogic;
        }

		/// <summary>
		/// Leaves the slot balance unassigned; LoadFrom copies one from another cell.
		/// </summary>
		public BattleCell(PlayerLogic playerLogic)
        {
			_buffs = new List<Buff>();
			_playerLogic = playerLogic;
        }

		/// <summary>
		/// Leaves _buffs null, which is why the buff-handling methods check for null.
		/// </summary>
		private BattleCell() { }

        /// <summary>
        /// Copies state from another cell. The unit, the last attacked cell and the slot data are
        /// shared references, while current stats are copied into a new UnitStats. The buff list is
        /// resized to match the source, and each existing Buff object is loaded in place. Buff
        /// casters and _lastAttackedCell still point into the source's battle until FinishCloning
        /// runs. Both buff lists must be non-null.
        /// </summary>
        public void LoadFrom(BattleCell battleCell)
        {
			HeroAttackModifier = battleCell.HeroAttackModifier;
			HeroDefenceModifier = battleCell.HeroDefenceModifier;
			_slotBalance = battleCell._slotBalance;
            _originalHp = battleCell._originalHp;
			_hp = battleCell._hp;
			_cooldown = battleCell._cooldown;
			_cooldownSettedThisTurn = battleCell._cooldownSettedThisTurn;
			_energy = battleCell._energy;
			_slotBalance = battleCell._slotBalance;
			_unit = battleCell._unit;
			_sameCellAttackCount = battleCell._sameCellAttackCount;
			_isSpawnedOrDonated = battleCell._isSpawnedOrDonated;
			_targetsUsed = battleCell._targetsUsed;
            RageDamageBoost = battleCell.RageDamageBoost;
            ResurrectUsedCount = battleCell.ResurrectUsedCount;
            RemoveBlind = battleCell.RemoveBlind;
			Invisible = battleCell.Invisible;
			_currentStatsInvalidated = battleCell._currentStatsInvalidated;
			_currentStats = battleCell._currentStats != null ? new UnitStats(battleCell._currentStats) : null;
            _lastAttackedCell = battleCell._lastAttackedCell;
			// Size difference of the two buff lists. A source with 3 buffs and a target with 5
			// gives -2, so the last two entries are removed.
			int c = battleCell._buffs.Count - _buffs.Count;
			if (c > 0)
			{
				for (int i = 0; i < c; i++)
				{
					_buffs.Add(new Buff());
				}
			}
            else if (c < 0)
			{
				int remCount = -c;
                _buffs.RemoveRange(_buffs.Count - remCount, remCount);
			}
            for (int i = 0; i < _buffs.Count; i++)
			{
				_buffs[i].LoadFrom(battleCell._buffs[i]);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Buff Create()
		{
			return new Buff();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void Copy(Buff dest, Buff src)
		{
			dest.LoadFrom(src);
		}

        /// <summary>
        /// Must run after LoadFrom, once this cell's battle controller can find every player and
        /// cell. The last attacked cell is looked up again by player id and cell id, and each buff
        /// is rebound to this cell.
        /// </summary>
        public void FinishCloning()
        {
            if (_lastAttackedCell != null)
            {
                _lastAttackedCell = _playerLogic.BattleController.FindPlayer(_lastAttackedCell.PlayerLogic.Player.PlayerId).GetCell(_lastAttackedCell.CellId);
            }
            if (_buffs != null)
            {
                for (int i = 0; i < _buffs.Count; i++)
				{
					_buffs[i].FinishCloning(this);
				}
            }
        }

        /// <summary>
        /// Also true when one of the unit's own self-targeting skills carries the modifier, so
        /// innate traits count as buffs here. Always false when the cell has no unit.
        /// </summary>
        public bool HasBuff(SpecialModifer specialModifier)
        {
			if (_buffs == null || _unit == null)
			{
				return false;
			}
			for (int i = 0; i < Unit.BalanceData.Skills.Length; i++)
			{
                UnitSkill skill = Unit.BalanceData.Skills[i];
				if (skill.Targets == Targets.Me && skill.HasSpecialModifier(specialModifier))
				{
                    return true;
				}
			}
            for (int i = 0; i < _buffs.Count; i++)
			{
				Buff buff = _buffs[i];
				if (buff.Skill.HasSpecialModifier(specialModifier))
				{
					return true;
				}
			}
			return false;
        }

        /// <summary>
        /// Gathers the modifier's impact from the unit's self-targeting skills and then from each
        /// buff. CasterCell and CasterCellSkill report the last nonzero contributor in that order.
        /// Any funcType other than Multiply or Add returns zero impact with no caster.
        /// </summary>
        public BuffImpact ComputeBuffsImpact(IBattleCell destCell, SpecialModifer specialModifier, FuncType funcType)
        {
            BuffImpact result = new BuffImpact();
			if (_buffs == null || _unit == null)
			{
				return result;
			}
            // Multiply combines impacts as 1 minus the product of (1 - x). For example, 0.2 and
            // 0.5 give 1 - 0.8 × 0.5 = 0.6.
            if (funcType == FuncType.Multiply)
			{
                result.Impact = 1.0m;
                bool impactFound = false;
				for (int i = 0; i < Unit.BalanceData.Skills.Length; i++)
				{
                    UnitSkill skill = Unit.BalanceData.Skills[i];
					if (skill.Targets == Targets.Me)
					{
                        decimal impactFromCaster = skill.ComputeImpact(this, destCell, specialModifier);
						result.Impact *= 1.0m - impactFromCaster;
                        if (impactFromCaster != 0m)
                        {
							impactFound = true;
							result.CasterCell = this;
							result.CasterCellSkill = skill;
                        }
					}
				}
                for (int i = 0; i < _buffs.Count; i++)
				{
					Buff buff = _buffs[i];
                    decimal impactFromCaster = buff.Skill.ComputeImpact(buff.Caster, destCell, specialModifier);
					result.Impact *= 1.0m - impactFromCaster;
                    if (impactFromCaster != 0m)
                    {
						impactFound = true;
						result.CasterCell = buff.Caster;
						result.CasterCellSkill = buff.Skill;
                    }
				}
                if (impactFound)
                {
					// When every contribution was zero, the result stays 0 instead of 1 - 1.
					result.Impact = 1.0m - result.Impact;
				}
                else
                {
                    result.Impact = 0;
                }
			}
            else if (funcType == FuncType.Add)
            {
				for (int i = 0; i < Unit.BalanceData.Skills.Length; i++)
				{
					UnitSkill skill = Unit.BalanceData.Skills[i];
					if (skill.Targets == Targets.Me)
					{
                        decimal impactFromCaster = skill.ComputeImpact(this, destCell, specialModifier);
						result.Impact += impactFromCaster;
						if (impactFromCaster != 0m)
						{
							result.CasterCell = this;
							result.CasterCellSkill = skill;
						}
					}
				}
                for (int i = 0; i < _buffs.Count; i++)
				{
					Buff buff = _buffs[i];
					decimal impactFromCaster = buff.Skill.ComputeImpact(buff.Caster, destCell, specialModifier);
					result.Impact += impactFromCaster;
					if (impactFromCaster != 0m)
					{
						result.CasterCell = buff.Caster;
						result.CasterCellSkill = buff.Skill;
					}
				}
            }
			return result;
        }

        /// <summary>
        /// Has no effect on a dead cell. Dispel runs first, then the skill's cooldown delta is
        /// applied, then the buff is added or refreshed if the skill has modified rounds for the
        /// caster. A refresh returns early and does not raise OnBuffsChanged.
        /// </summary>
        public void ApplyBuff(IBattleCell casterCell, UnitSkill skill)
        {
            if (Hp == 0)
            {
                return;
            }
			// Removes every buff whose caster's magic school level is at or below the filter, so a
			// filter of 2 strips level 1 and 2 buffs. i-- keeps the loop from skipping the entry
			// that shifts into the removed slot.
			SkillEffect dispelEffect = skill.GetSpecialModifier(SpecialModifer.Dispel);
            if (dispelEffect != null && _buffs != null)
			{
				for (int i = 0; i < _buffs.Count; i++)
				{
					if (_buffs[i].Caster.Unit.BalanceData.MagicSchoolLevel <= dispelEffect.MagicSchoolLevelFilter)
					{
                        InvalidateStatsByBuff(_buffs[i]);
						_buffs.RemoveAt(i);
						i--;
					}
				}
			}

            // Recomputing onto blank stats gives the skill's own deltas. A nonzero cooldown delta
            // is added to the current cooldown and clamped at 0.
            UnitStats unitStats = skill.RecomputeStats(null, new UnitStats());
			if (unitStats.Cooldown != 0)
			{
				SetNewCooldown(_cooldown + unitStats.Cooldown);
			}

			if (skill.HasModifiedRounds(casterCell))
			{
                if (_buffs != null)
                {
                    for (int i = 0; i < _buffs.Count; i++)
                    {
                        Buff curBuff = _buffs[i];
                        // Reapplying the same skill refreshes it with the new caster and moves it
                        // to the end of the list, so it is applied last in the stat rebuild.
                        if (curBuff.Skill == skill)
                        {
                            curBuff.Reactivate(casterCell);
                            _buffs.Remove(curBuff);
                            _buffs.Add(curBuff);
                            return;
                        }
                    }
                }

                if (_buffs == null)
				{
					_buffs = new List<Buff>();
				}
				_buffs.Add(new Buff(skill, casterCell));
				InvalidateStatsByBuff(_buffs[_buffs.Count - 1]);

                // Rage costs HP and keeps at least 1 HP. With OriginalHp 100, impact 0.3 and 20
                // HP, the boost is min(30, 19) = 19, leaving 1 HP and adding 19 to each damage
                // bound.
                decimal rageImpact = skill.ComputeImpact(casterCell, this, SpecialModifer.Rage);

                if (rageImpact != 0m)
                {
                    RageDamageBoost = Math.Min((int)(_originalHp * rageImpact), _hp - 1);
                    ChangeHp(-RageDamageBoost);
                }
            }

			if (OnBuffsChanged != null)
			{
				OnBuffsChanged();
			}
        }

        /// <summary>
        /// A self-targeted buff dirties only this cell. NearMe and NearMeBeforeWeapons buffs dirty
        /// each neighbouring cell of the same player, because those cells read it as an aura. Other
        /// target kinds dirty nothing.
        /// </summary>
        private void InvalidateStatsByBuff(Buff buff)
        {
            if (buff.Skill.Targets == Targets.Me)
            {
                InvalidateCurrentStats();
			}
			else if (buff.Skill.Targets == Targets.NearMe || buff.Skill.Targets == Targets.NearMeBeforeWeapons)
			{
                List<int> nearCells = Balance.Balance.ArmySlotsBalance.GetNearCells(CellId);
                for (int i = 0; i < nearCells.Count; i++)
				{
                    BattleCell nearCell = _playerLogic.GetCell(nearCells[i]);
                    nearCell.InvalidateCurrentStats();
				}
			}
        }

		/// <summary>
		/// Records repeat attacks on the same cell, uses up one target, marks stats dirty because
		/// the repeat count changes ranged damage, and reveals an invisible cell.
		/// </summary>
		public void BeginOfMove(BattleCell cellAttacked)
        {
			if (_lastAttackedCell == cellAttacked)
            {
				_sameCellAttackCount++;
            }
			else
			{
				_lastAttackedCell = cellAttacked;
				_sameCellAttackCount = 0;
			}
			_targetsUsed++;
			_currentStatsInvalidated = true;

			MakeVisible();
		}

		public void EndOfMove()
        {
            // Once all targets are used by a living unit, the cooldown comes from current stats
            // and is flagged so turn end does not reduce it straight away.
            if (TargetsLeft == 0 && Hp > 0)
            {
				_cooldownSettedThisTurn = true;
				SetNewCooldown(CurrentStats.Cooldown);
			}

			if (Unit.BalanceData.UnitType == UnitType.Weapon)
            {
				_playerLogic.IsWeaponsUsedThisTurn = true;
			}
        }

		/// <summary>
		/// Consumes the RemoveBlind flag: every buff carrying Blind is removed, and an event is
		/// raised only if something was removed.
		/// </summary>
		public void TryRemoveBlindEffect()
        {
			if (RemoveBlind)
			{
                if (_buffs != null)
				{
					bool buffRemoved = false;
                    for (int i = 0; i < _buffs.Count; i++)
					{
						if (RemoveBlind && _buffs[i].Skill != null && _buffs[i].Skill.HasSpecialModifier(SpecialModifer.Blind))
						{
							_buffs.RemoveAt(i);
							i--;
							buffRemoved = true;
						}
					}

                    if (buffRemoved && OnBuffsChanged != null)
                    {
                        OnBuffsChanged();
                    }
				}
				RemoveBlind = false;
			}
        }

        /// <summary>
        /// Dead cells are skipped. A buff whose FinalizeMove returns true has expired and is
        /// removed, dirtying the stats it affected. OnBuffsChanged is raised whenever the list
        /// exists, even if nothing expired.
        /// </summary>
        public void ProcessTurnEnd()
        {
            if (_hp == 0)
			{
                return;
			}

			if (_buffs != null)
            {
				for (int i = 0; i < _buffs.Count; i++)
				{
					if (_buffs[i].FinalizeMove())
					{
						InvalidateStatsByBuff(_buffs[i]);
						_buffs.RemoveAt(i);
						i--;
					}
				}

                if (OnBuffsChanged != null)
                {
                    OnBuffsChanged();
                } 
			}

			// Runs after expiry, so a rage buff that just ended clears the boost.
			if (!HasBuff(SpecialModifer.Rage))
			{
				RageDamageBoost = 0;
			}
            RemoveBlind = false;
			_targetsUsed = 0;

            // Cells of the active player count the cooldown down by one unless it was set this
            // turn; other players' cells may regain invisibility.
            if (_playerLogic.BattleController.ActivePlayer == _playerLogic)
			{
                if (_cooldownSettedThisTurn)
				{
					_cooldownSettedThisTurn = false;
				}
				else
				{
					SetNewCooldown(_cooldown - 1);
				}
			}
			else
			{
				TryRestoreInvisibility();
			}
        }

		/// <summary>
		/// Invisibility returns only while a skill or buff grants it, and the event is raised only
		/// on an actual change.
		/// </summary>
		private void TryRestoreInvisibility()
        {
			if (HasBuff(SpecialModifer.Invisibility) && !Invisible)
			{
				Invisible = true;
				OnInvisibilityChanged?.Invoke();
			}
		}

		public void MakeVisible()
        {
            if (Invisible)
            {
				Invisible = false;
				OnInvisibilityChanged?.Invoke();
			}
		}

        private void InvalidateCurrentStats()
        {
            _currentStatsInvalidated = true;
        }

		/// <summary>
		/// Rebuild order: balance stats, plus the rage boost, NearMe skills of living neighbours,
		/// each buff in list order, and last the ranged rule. A null _currentStats counts as dirty.
		/// The cell must hold a unit when a rebuild runs.
		/// </summary>
		public void ValidateCurrentStats()
        {
            if (_currentStats == null)
			{
				_currentStats = new UnitStats();
                _currentStatsInvalidated = true;
			}
            if (_currentStatsInvalidated)
            {
                _currentStats.LoadFrom(Unit.BalanceData.Stats);

				_currentStats.DamageMin += RageDamageBoost;
                _currentStats.DamageMax += RageDamageBoost;

				PlayerLogic playerLogic = PlayerLogic;
				List<int> nearCells = Balance.Balance.ArmySlotsBalance.GetNearCells(CellId);
				for (int cellId = 0; cellId < nearCells.Count; cellId++)
				{
					BattleCell nearbyCell = playerLogic.GetCell(nearCells[cellId]);
                    // Dead neighbours give no aura, so a neighbour dying or reviving must dirty
                    // this cell, which ChangeHp arranges through its buffs and revive branches.
                    if (nearbyCell._hp > 0)
                    {
                        for (int i = 0; i < nearbyCell.Unit.BalanceData.Skills.Length; i++)
                        {
                            UnitSkill skill = nearbyCell.Unit.BalanceData.Skills[i];
                            if (skill.Targets == Targets.NearMe)
                            {
								_currentStats = skill.RecomputeStats(this, _currentStats);
                            }
                        }
                    }
				}

				if (_buffs != null)
                {
                    for (int i = 0; i < _buffs.Count; i++)
					{
						Buff buff = _buffs[i];
						_currentStats = buff.RecomputeStats(_currentStats);
					}
				}

                // A ranged unit attacking the same cell again deals fixed top damage. For example,
                // current 4–6 with base max 8 becomes 8–8.
                if (Unit.BalanceData.Ranging && _sameCellAttackCount > 0)
                {
					_currentStats.DamageMax = Math.Max(_currentStats.DamageMax, Unit.BalanceData.Stats.DamageMax);
					_currentStats.DamageMin = _currentStats.DamageMax;
				}

				_currentStatsInvalidated = false;
			}
        }
        
        /// <summary>
        /// Healing is capped at OriginalHp and damage floors at 0, so with 10 of 30 HP, +25 gives
        /// 30 and -15 gives 0. At 0 HP, buffs are cleared (dirtying the stats they affected), the
        /// cooldown is reset and the death is logged unless AI performance mode is on. Rising from
        /// 0 dirties stats. OnHpChanged is raised on every call.
        /// </summary>
        public void ChangeHp(int amount)
        {
            int originalHp = _hp;
            int newValue = _hp + amount;
            newValue = Math.Min(newValue, _originalHp);
            SetHp(newValue);
            if (newValue <= 0)
            {
                if (_buffs != null)
                {
                    for (int i = 0; i < _buffs.Count; i++)
					{
						InvalidateStatsByBuff(_buffs[i]);
					}

                    _buffs.Clear();

                    if (OnBuffsChanged != null)
                    {
                        OnBuffsChanged();
                    }
                }

                SetNewCooldown(0);

				if (!_playerLogic.BattleController.EnableMaximumPerformanceForAiComputation)
				{
					_playerLogic.BattleController.LogEvent("Unit " + _playerLogic.Player.PlayerId + " " + CellId + ": died");
				}
			}
			else if (originalHp <= 0)
			{
				InvalidateCurrentStats();
			}
			if (OnHpChanged != null)
            {
                OnHpChanged();
            }
        }

        /// <summary>
        /// Clamps energy to 0 to EnergyCapacity and raises the event only when the value actually
        /// changes; a cell without a unit is ignored.
        /// </summary>
        public void ChangeEnergy(int amount)
        {
			if (_unit == null)
			{
				return;
			}

            int newEnergy = _energy + amount;
			newEnergy = MathLib.Math.Clamp(newEnergy, 0, _unit.BalanceData.EnergyCapacity);
            if (_energy != newEnergy)
            {
				_energy = newEnergy;
				if (OnEnergyChanged != null)
				{
					OnEnergyChanged();
				}
			}
        }

		#region Set Methods
		private void SetHp(int hp)
        {
            if (hp > 0)
            {
                _hp = hp;
            }
            else
            {
                _hp = 0;
            }
        }

        /// <summary>
        /// Resets per-unit state for a new occupant. A count above 0 gives full HP, starting energy
        /// and the starting cooldown. A count of 0 leaves the slot with zero HP and energy. Stats
        /// are marked dirty, and a unit with innate invisibility starts invisible.
        /// </summary>
        public void SetUnitInCell(Unit unit, int count, bool spawnedOrDonated)
        {
			ResurrectUsedCount = 0;
			Invisible = false;
			RemoveBlind = false;
            RageDamageBoost = 0;
            _buffs.Clear();
            _cooldown = 0;
            _cooldownSettedThisTurn = false;
            _isSpawnedOrDonated = spawnedOrDonated;
            _unit = unit;
			_targetsUsed = 0;

            HeroAttackModifier = 0m;
            HeroDefenceModifier = 0m;
			// Hero modifiers need both a unit and a hero, and each skill name must resolve in the
			// skill balance; otherwise they stay 0.
			if (_unit != null && _playerLogic.Player.Hero != null)
			{
                if (!string.IsNullOrEmpty(_unit.BalanceData.HeroAttackSkill))
				{
                    Balance.Skills.Skill skill = Balance.Balance.SkillBalance.GetData(_unit.BalanceData.HeroAttackSkill);
                    if (skill != null)
                    {
                        HeroAttackModifier = skill.GetEffect<decimal>(_playerLogic.Player.Hero);
                    }
				}

				if (!string.IsNullOrEmpty(_unit.BalanceData.HeroDefenceSkill))
				{
                    Balance.Skills.Skill skill = Balance.Balance.SkillBalance.GetData(_unit.BalanceData.HeroDefenceSkill);
                    if (skill != null)
                    {
						HeroDefenceModifier = skill.GetEffect<decimal>(_playerLogic.Player.Hero);
					}
				}
			}

            if (_unit != null)
            {
                _originalHp = _unit.BalanceData.Hp;
            }

			if (count > 0)
			{
                _hp = _unit.BalanceData.Hp;
                _energy = _unit.BalanceData.EnergyAtStart;
				if (Unit.BalanceData.CooldownAtStart > 0)
				{
                    SetNewCooldown(Unit.BalanceData.CooldownAtStart);
				}
				else
				{
                    SetNewCooldown(Unit.BalanceData.CooldownAtStart);
				}
			}
            else
            {
                _hp = 0;
                _energy = 0;
            }
			InvalidateCurrentStats();
			TryRestoreInvisibility();
		}

		/// <summary>
		/// Sets the cap and current HP together without raising events or dirtying stats.
		/// </summary>
		public void SetOriginalHp(int hp)
        {
            _originalHp = hp;
            _hp = hp;
        }

		private void UpdateCellFromArmyContainer()
        {
            if (_hp <= 0)
            {
                return;
            }
        }

		/// <summary>
		/// Clamps at 0 and raises OnCooldownChanged on every call, even when the value is
		/// unchanged.
		/// </summary>
		private void SetNewCooldown(int cooldown)
        {
			_cooldown = Math.Max(0, cooldown);

			if (OnCooldownChanged != null)
			{
				OnCooldownChanged();
			}
		}
		#endregion

		/// <summary>
		/// Result of ComputeBuffsImpact: the combined impact and the last skill and caster that
		/// contributed a nonzero part.
		/// </summary>
		public struct BuffImpact
		{
			public decimal Impact;
			public IBattleCell CasterCell;
			public UnitSkill CasterCellSkill;
		}

        private static List<Buff> _emptyList = new List<Buff>();
	}
}

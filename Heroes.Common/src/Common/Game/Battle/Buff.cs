/*
 * Tracks a skill effect applied by a caster cell and counts down its lifetime. The counter is set
 * to twice the skill's modified rounds on creation or reactivation, and it drops by one on each
 * FinalizeMove, which reports expiry. After a battle is cloned, FinishCloning re-points the caster
 * to the matching cell in the new controller.
 */
using System.Runtime.CompilerServices;
using Heroes.Common.Balance;

namespace Heroes.Common.Game.Battle
{
	public class Buff
	{
		UnitSkill _skill;
		IBattleCell _casterCell;
		/// <summary>
		/// Remaining ticks; e.g. a skill modified to 3 rounds starts at 6, so six FinalizeMove
		/// calls expire it.
		/// </summary>
		int _round;

		public UnitSkill Skill
		{
			get { return _skill; }
		}

		public IBattleCell Caster
		{
			get { return _casterCell; }
		}

		public int RoundLeft
		{
			get { return _round; }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Buff(UnitSkill skill, IBattleCell casterCell)
		{
			_skill = skill;
			Reactivate(casterCell);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Buff()
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void LoadFrom(Buff buff)
		{
			_skill = buff._skill;
			_casterCell = buff._casterCell;
			_round = buff._round;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void FinishCloning(BattleCell battleCell)
		{
			if (_casterCell != null)
			{
				var player = battleCell.PlayerLogic.BattleController.FindPlayer(_casterCell.PlayerLogic.Player.PlayerId);
				if (_casterCell is BattleCell)
				{
					var oldCell = (BattleCell)_casterCell;
					_casterCell = player.GetCell(oldCell.CellId);
					return;
				}
				if (_casterCell is SpellCell)
				{
					var oldCell = (SpellCell)_casterCell;
					_casterCell = player.GetSpellCell(oldCell.Unit);
				}
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Reactivate(IBattleCell casterCell)
		{
			_casterCell = casterCell;
			_round = _skill.GetModifiedRounds(casterCell) * 2;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public UnitStats RecomputeStats(UnitStats stats)
		{
			// The skill is given null as its first argument.
			return _skill.RecomputeStats(null, stats);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool FinalizeMove()
		{
			// Returns true on expiry; a counter already at zero goes negative and keeps reporting
			// true.
			_round--;
			if (_round <= 0)
				return true;
			else
				return false;
		}
	}
}

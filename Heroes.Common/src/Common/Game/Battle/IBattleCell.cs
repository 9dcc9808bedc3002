using Heroes.Common.Balance;

namespace Heroes.Common.Game.Battle
{
	/// <summary>
	/// A cell that takes part in a battle action as caster or target: a unit's BattleCell or a
	/// spell's SpellCell. Damage groups, buffs and the AI work through it.
	/// </summary>
	public interface IBattleCell
	{
		int CellId { get; }

		int Hp { get; }

		int Energy { get; }

		int Cooldown { get; }

		bool Invisible { get; }

		int ResurrectUsedCount { get; set; }

		Unit Unit { get; }

		PlayerLogic PlayerLogic { get; }

		UnitStats CurrentStats { get; }

		void ChangeHp(int amount);

		void ChangeEnergy(int amount);
	}
}

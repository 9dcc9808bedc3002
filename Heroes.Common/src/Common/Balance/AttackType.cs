using System;

namespace Heroes.Common.Balance
{
	/// <summary>
	/// Type of attack this unit have
	/// </summary>
	public enum AttackType
	{
		/// <summary>
		/// Unknown / Unset
		/// </summary>
		None	= 0,
		/// <summary>
		/// Melee attack
		/// </summary>
		Melee	= 1,
		/// <summary>
		/// Ranged attack
		/// </summary>
		Ranged	= 2,
		/// <summary>
		/// Flying unit
		/// </summary>
		Flying	= 4,
		/// <summary>
		/// All kinds of attack
		/// </summary>
		Any = Melee | Ranged | Flying,
		Placeholder = 8
	}
}

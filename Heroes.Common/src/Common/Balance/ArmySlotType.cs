namespace Heroes.Common.Balance
{
	/// <summary>
	/// army unit type
	/// </summary>
	public enum ArmySlotType
	{
		/// <summary>
		/// undefined type
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Peasent,Swordsman,Archer..
		/// </summary>
		Small = 1,

		/// <summary>
		/// Knight,Berserk,Pikemen..
		/// </summary>
		Big = 2,
		/// <summary>
		/// Spell and Fortification are bit flags like Small and Big, so Any covers all four.
		/// </summary>
		Spell = 4,
		Fortification = 8,

		/// <summary>
		/// any type
		/// </summary>
		Any = Small | Big | Spell | Fortification,
	}
}

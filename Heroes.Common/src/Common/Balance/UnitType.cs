namespace Heroes.Common.Balance
{
	/// <summary>
	/// flags on game unit type
	/// </summary>
	public enum UnitType
	{
		/// <summary>
		/// undefined type
		/// </summary>
		None = 0,
		/// <summary>
		/// movable unit entity
		/// </summary>
		Unit = 1,
		/// <summary>
		/// ammunition entity generated regully as a result of attack - e.g arrow or condensed light
		/// </summary>
		Weapon = 2,
		/// <summary>
		/// structure entity or defensive unit
		/// </summary>
		Fortification = 4,
		/// <summary>
		/// spell/ability entity
		/// </summary>
		Spell = 8,
		/// <summary>
		/// any king of unit entity
		/// </summary>
		Any = Unit | Weapon | Fortification,
		/// <summary>
		/// companion entity that keeps its army cell: it is neither dragged nor replaced
		/// </summary>
		Pet = 16,
	}
}

namespace Heroes.Common.Balance
{
	/// <summary>
	/// kind of splash damage
	/// </summary>
	public enum SplashDamageType
	{
		/// <summary>
		/// None means the attack has no splash effect.
		/// </summary>
		None = 0,
		ArbalesterStyle = 1,
		MortarStyle = 2,
		DragonStyle = 3,
		KnightStyle = 4,
		Cell = 5
	}
}

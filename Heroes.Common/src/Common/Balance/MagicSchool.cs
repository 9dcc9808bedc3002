namespace Heroes.Common.Balance
{
    /// <summary>
    /// item magical definetion types
    /// </summary>
	public enum MagicSchool
	{
		/// <summary>
		/// Only None is pinned to 0; the others follow in order from 1.
		/// </summary>
		None=0, Water, Fire, Earth, Air,
		/// <summary>
		/// the school of the healing spells
		/// </summary>
		Life,
		/// <summary>
		/// not a school: the spell list's filter that lets every school through
		/// </summary>
		All
	}
}

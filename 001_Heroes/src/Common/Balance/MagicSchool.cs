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
		None=0, Water, Fire, Earth, Air
	}
}

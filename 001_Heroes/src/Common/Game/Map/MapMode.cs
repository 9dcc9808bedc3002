namespace Heroes.Common.Game.Map
{
	public enum MapMode
	{
		MyMap,
		/// <summary>
		/// the shared world map, whose zones players take from each other
		/// </summary>
		Global
	}
}

namespace Heroes.Common.Game.Map
{
	public enum MapMode
	{
		MyMap,
		/// <summary>
		/// the client's name for the player's own territory map, whose zones not yet the player's
		/// offer the attack that opens their PvE map
		/// </summary>
		Global = MyMap
	}
}

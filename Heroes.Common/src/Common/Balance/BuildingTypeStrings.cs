/*
 * Holds the string keys that name building types in balance data.
 */
namespace Heroes.Common.Balance
{
	/// <summary>
	/// building type keys
	/// </summary>
	public static class BuildingTypeStrings
	{
		public const string TownHall = "town_hall";
		/// <summary>
		/// The ClanCastle key text differs from the constant's name.
		/// </summary>
		public const string ClanCastle = "order_castle";
		public const string Arena = "arena";
		public const string Storage = "gold_storage";
		public const string Barracks = "barracks";
		public const string MagicTower = "magic_tower";
		public const string Fort = "fort";
	}
}

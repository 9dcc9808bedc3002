/*
 * Declares BonusType, an enum with no members, so only zero exists.
 */
namespace Heroes.Common.Game
{
	public enum BonusType
	{
	}
}

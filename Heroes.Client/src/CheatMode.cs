/*
 * Global switch, on by default, for whether cheats are offered.
 */
using Heroes.Common;

public static class CheatMode
{
	public static bool OfferCheats = true;
}

/*
 * Empty statistics class with no members.
 */
namespace Heroes.Common.Game.Battle
{
    public class BattleTesterStatistics
    {
    }
}

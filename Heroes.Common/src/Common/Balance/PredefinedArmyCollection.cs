/*
 * Holds PredefinedArmy records; it adds no members beyond its generic base class.
 */
namespace Heroes.Common.Balance
{
    public class PredefinedArmyCollection : GenericBalanceHolderWithLevel<PredefinedArmy>
    {
    }
}

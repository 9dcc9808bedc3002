/*
 * Holds zone balance entries with the generic holder's behavior and nothing added.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class ZoneBalanceDataCollection : GenericBalanceHolder<ZoneBalanceData>
    {
    }
}

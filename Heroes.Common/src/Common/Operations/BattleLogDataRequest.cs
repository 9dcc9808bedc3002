/*
 * Request message that names one battle whose log data is wanted.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class BattleLogDataRequest : IOperation
    {
        public int Code { get { return 23; } }

        [JsonProperty]
        public long BattleId { get; set; }
    }
}

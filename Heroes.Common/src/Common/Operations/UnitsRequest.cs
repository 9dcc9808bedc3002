/*
 * One unit request: its id, its start time, the counts of units requested and received, and a
 * count per Unit waiting to be applied.
 */
using System.Collections.Generic;

using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class UnitsRequest
    {
        [JsonProperty]
        public long Id { get; set; }
        [JsonProperty]
        public Time RequestStartTime { get; set; }
        [JsonProperty]
        public int UnitsRequested { get; set; }
        [JsonProperty]
        public int UnitsRecieved { get; set; }
        [JsonProperty]
        public Dictionary<Unit, int> UnitsToApply { get; set; }
    }
}

/*
 * Record of one join request: the clan it targets and the time it started.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class JoinRequest
    {
        [JsonProperty]
        public Time RequestStartTime { get; set; }
        [JsonProperty]
        public long ClanId { get; set; }
    }
}

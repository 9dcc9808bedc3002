using Heroes.Common.NetworkFramework;
using Heroes.Common.Newtonsoft.Json;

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

/*
 * Serializable gift record: a message with named variables for its text, the items granted, and
 * its creation and expiration times.
 */
using System.Collections.Generic;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Game
{
    public class Gift
    {
        [JsonProperty]
        public string Message { get; set; }

        [JsonProperty]
        public List<KeyValuePair<string, object>> Variables { get; set; }

        [JsonProperty]
        public ItemStorage Items { get; set; }

        [JsonProperty]
        public Time CreationTime { get; set; }

        [JsonProperty]
        public Time ExpirationTime { get; set; }
    }
}

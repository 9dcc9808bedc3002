/*
 * Clan attributes used by clan creation requests, clan data events and clan search results.
 */
using System;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class ClanSettings
    {
        [JsonProperty]
        public string Name { get; set; }
        [JsonProperty]
        public string Slogan { get; set; }
        [JsonProperty]
        public string Rules { get; set; }
        [JsonProperty]
        public ClanType Type { get; set; }
    }
}

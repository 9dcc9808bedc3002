/*
 * Value type that pairs a user id with that member's clan data.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public struct ClanMember
    {
        [JsonProperty]
        public long UserId { get; set; }
        [JsonProperty]
        public ClanMemberData Data { get; set; }
    }
}

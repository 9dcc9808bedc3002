/*
 * Event message with a clan's id and settings and three lists of ClanMember entries: all members,
 * members whose data changed, and active join requests.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class ClanDataEvent : IOperation
    {
        public int Code { get { return 100; }}

        [JsonProperty]
        public long Id { get; set; }
        [JsonProperty]
        public ClanSettings Settings { get; set; }

        [JsonProperty]
        public List<ClanMember> Users { get; set; }
        [JsonProperty]
        public List<ClanMember> UsersChanged { get; set; }

        [JsonProperty]
        public List<ClanMember> ActiveJoinRequests { get; set; }
    }
}

/*
 * Per-member clan state: the member's role, totals of units donated and received, the member's
 * current unit request, and its join requests.
 */
using System.Collections.Generic;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Heroes.Common.Game;

namespace Heroes.Common.Operations
{
    public class ClanMemberData
    {
        [JsonProperty]
        public ClanRole Role { get; set; }
        [JsonProperty]
        public int TotalDonatedUnits { get; set; }
        [JsonProperty]
        public int TotalReceivedUnits { get; set; }
        [JsonProperty]
        public UnitsRequest DonateRequest { get; set; }
        [JsonProperty]
        public List<JoinRequest> JoinRequests { get; set; }
    }
}

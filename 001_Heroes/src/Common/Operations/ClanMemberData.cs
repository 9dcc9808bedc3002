using System.Collections.Generic;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Newtonsoft.Json;
using Heroes.Common.Balance.Clans;
using Heroes.Common.Game;
using Heroes.Common.Game.ApiNotifications;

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

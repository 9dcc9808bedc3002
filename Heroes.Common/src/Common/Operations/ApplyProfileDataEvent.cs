/*
 * Carries profile changes into a PrivateProfile through ApplyToProfile, which merges donated units
 * and new gifts and skips either list when it is null.
 */
using Newtonsoft.Json;
using Heroes.Common.Game;
using System.Collections.Generic;

namespace Heroes.Common.Operations
{
    public class ApplyProfileDataEvent : IOperation
    {
        public int Code{ get{return 17;} }

        [JsonProperty]
        public uint TaskId { get; set; }
        [JsonProperty]
        public List<UnitData> DonatedUnits { get; set; }
        [JsonProperty]
        public List<Gift> Gifts { get; set; }

        public struct UnitData
        {
            [JsonProperty]
            public Unit Unit { get; set; }
            [JsonProperty]
            public long PlayerId { get; set; }
        }

        public void ApplyToProfile(PrivateProfile profile)
        {
            if(DonatedUnits!=null)
            {
                foreach(var unitData in DonatedUnits)
                {
                    // Each entry adds one unit to the donated army before the receive event fires
                    // with that entry, so listeners already see the unit.
                    profile.DonatedArmy.AddUnitToArmy(unitData.Unit, 1);
                    profile._onDonatedUnitReceived?.Raise(unitData);
                }
            }

            if (Gifts != null)
            {
                // Appending keeps the indices of existing gifts, which AcceptGiftRequest uses to
                // pick a gift.
                profile.Gifts.AddRange(Gifts);
            }
        }
    }
}

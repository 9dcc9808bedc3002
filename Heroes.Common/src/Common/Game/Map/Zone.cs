/*
 * A map zone component that records its PvE map balance id, the objects inside it and its
 * neighbouring zones. A zone counts as available if its map id is 0 or it borders a zone this
 * player owns. On activation it takes ownership of itself when the user's profile shows its map as
 * completed. Reset must run before ZoneObjects or SiblingZones are used, unless deserialization
 * has filled them.
 */
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Game.Map
{
    public class Zone : Component
    {
        #region JSON fields
        [JsonProperty("balanceId")]
        private int _balanceId;

        /// <summary>
        /// Ids of net objects in this zone, resolved through the object manager when needed.
        /// </summary>
        [JsonProperty("zoneObjects")]
        private List<ObjectId> _zoneObjects;

        /// <summary>
        /// Neighbouring zones, checked by IsZoneAvailable to see whether any of them is owned.
        /// </summary>
        [JsonProperty("siblingZones")]
        private List<ObjectId> _siblingZones;
        #endregion

        public void Reset()
        {
            _zoneObjects = new List<ObjectId>();
            _siblingZones = new List<ObjectId>();
        }

        public List<ObjectId> ZoneObjects { get { return _zoneObjects; } }

        public List<ObjectId> SiblingZones { get { return _siblingZones; } }

        /// <summary>
        /// Only the map id is stored; each read looks the map up again in the balance data, and
        /// setting null stores id 0.
        /// </summary>
        public PveMap BalanceData
        {
            get { return Balance.Balance.GetPveMapBalance(_balanceId); }
            set { _balanceId = value == null ? 0 : value.MapId; }
        }

        public OwnerComponent Owner { get { return NetObject.GetComponent<OwnerComponent>(); } }

        public bool IsZoneAvailable()
        {
            // A zone with map id 0 is always available, whatever its neighbours are.
            if (BalanceData.MapId == 0)
            {
                return true;
            }
            foreach (var siblingZone in _siblingZones)
            {
                Zone zone;
                // Sibling ids that don't resolve to a Zone component are skipped; one owned
                // sibling is enough.
                if (NetObject.Manager.FindComponent(siblingZone, out zone) && zone.Owner.IsMine)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The zone is claimed only when the object manager's user data is a Map with a user
        /// profile; otherwise ownership is left unchanged.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            var pveMap = NetObject.Manager.UserData as Map;
            if (pveMap != null && pveMap.UserProfile != null)
            {
                var mapState = pveMap.UserProfile.PveMapsStates.GetPveMapState(BalanceData.MapId);
                // A completed map in the profile means this player already holds the zone, so
                // ownership is taken on every activation.
                if (mapState.IsCompleted())
                {
                    Owner.Take();
                }
            }
        }
    }
}

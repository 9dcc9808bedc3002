/*
 * Builds the view of another player's base used for a raid. It wraps that player's profiles and
 * computes, once at construction, the loot an attacker can take and the defending army. Grabbable
 * loot comes from production on mines, reward loot from stored items scaled by home town level,
 * and the army from the rebuilt fort army component. The parameterless constructor leaves every
 * field null, and deserialization restores the JSON-marked fields directly.
 */
using System.Collections.Generic;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Balance;
using Newtonsoft.Json;

namespace Heroes.Common.Game
{
    public class EnemyMapWrapper
    {
        [JsonProperty]
        private PrivateProfile _privateProfile;
        [JsonProperty]
        private PublicProfile _publicProfile;
        [JsonProperty]
        private ItemStorage _grabbableLoot;
        [JsonProperty]
        private ItemStorage _rewardLoot;
        [JsonProperty]
        private ArmySquad _army;

        /// <summary>
        /// Reads through the private profile, so the profile must be set.
        /// </summary>
        public MapManager MapManager
        {
            get
            {
                return PrivateProfile.MapManager;
            }
        }

        public PrivateProfile PrivateProfile
        {
            get { return _privateProfile; }
        }

        public PublicProfile PublicProfile
        {
            get { return _publicProfile; }
        }

        public long UserId
        {
            get { return _publicProfile.Id; }
        }

        public ItemStorage GrabbableLoot
        {
            get { return _grabbableLoot; }
        }

        public ItemStorage RewardLoot
        {
            get { return _rewardLoot; }
        }

        public ArmySquad Army
        {
            get { return _army; }
        }

        public EnemyMapWrapper()
        {
            // default constructor for serialization
        }

        public EnemyMapWrapper(PublicProfile publicProfile, PrivateProfile privateProfile, bool skipAddPeasants = false)
        {
            _publicProfile = publicProfile;
            _privateProfile = privateProfile;
            var sourceMineNetObjects = new List<ResourceProductionComponent>();

            // Selects only map objects that have a production component and an owner component
            // reporting IsMineWithZone. Other objects add no loot.
            foreach (var netObject in this.MapManager.NetManagerIndex.NetObjects)
            {
                ResourceProductionComponent mineComponent = netObject.GetComponent<ResourceProductionComponent>();
                OwnerComponent ownerComponent = netObject.GetComponent<OwnerComponent>();

                if (mineComponent != null && ownerComponent != null && ownerComponent.IsMineWithZone())
                {
                    sourceMineNetObjects.Add(mineComponent);
                }
            }

            var storages = new ItemStorage();
            var allItemsStorage = new ItemStorage();

            foreach (var mine in sourceMineNetObjects)
            {
                storages.Add(mine.Amount);
            }

            // The != goes through Item's operator and thus Equals, so any premium CurrencyItem
            // instance is excluded, not just the shared one.
            foreach (var itemPair in MapManager.UserProfile.Items.Items)
            {
                if (itemPair.Key != CurrencyItem.Premium)
                    allItemsStorage.Add(itemPair.Key, itemPair.Value);
            }

            _grabbableLoot = new ItemStorage();
            _rewardLoot = new ItemStorage();

            foreach (var itemPair in storages.Items)
            {
                // Truncating cast. Example: 1000 produced with a percent of 0.2 gives 200, while
                // 999 gives 199.
                int lootAmount = (int) (itemPair.Value * Balance.Balance.CommonBalance.RaidVillagesLootPercent);
                _grabbableLoot.Add(itemPair.Key, lootAmount);
            }

            int storageLevel = privateProfile.MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level;
            // Level N uses entry N - 1 of the table. A level beyond the table leaves reward loot
            // empty.
            if (storageLevel - 1 < Balance.Balance.CommonBalance.RaidStorageLootPercent.Count)
            {
                var lootLimits = Balance.Balance.CommonBalance.RaidStorageLootPercent[storageLevel - 1];

                foreach (var itemPair in allItemsStorage.Items)
                {
                    // A percent of the stock, capped per item. Example: 5000 stored with 0.1 and a
                    // maximum of 300 gives min(500, 300) = 300.
                    int lootAmount = System.Math.Min((int) (itemPair.Value * lootLimits.Percent), lootLimits.Maximum);
                    _rewardLoot.Add(itemPair.Key, lootAmount);
                }
            }

            // Rebuilds fortifications and, unless skipAddPeasants is set, adds peasants on the
            // profile's own fort army component before taking its container. Building a wrapper
            // therefore changes that profile's army.
            FortArmyComponent fortArmy = privateProfile.GetArmyComponent<FortArmyComponent>();
            fortArmy.RegenerateFortifications();
            if (!skipAddPeasants)
                fortArmy.AddPeasants();
            _army = fortArmy.ArmyContainer;
        }
    }
}

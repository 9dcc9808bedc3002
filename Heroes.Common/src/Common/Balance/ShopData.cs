/*
 * Defines a purchasable shop entry loaded from JSON balance data and the logic that applies a
 * purchase to a player's private profile. Apply builds the price, which is the fixed Price plus a
 * premium charge for any storage-fill part worked out by ComputeAmounts. It charges that price
 * unless the entry is an in-app purchase or is marked free, and records the purchase in the
 * profile's per-item state. It then extends shield, VIP and unit-activation timers, grants items
 * and queues gift items. GetTotalPrice and Apply both call ComputeAmounts on the same profile with
 * nothing changed in between, so the charged premium and the granted currency come from the same
 * amount. ShopDataCollection looks entries up by the unit type they activate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Game;
using Newtonsoft.Json;
using MathLib;

namespace Heroes.Common.Balance
{
    using Heroes.Common.Game.Map;
    using Heroes.Common.NetworkFramework;

    /// <summary>
    /// Identified by the private _edid and _id fields, which are filled from JSON and exposed
    /// through the IGenericBalanceData methods at the end of the class.
    /// </summary>
    public class ShopData : IGenericBalanceData, IBalanceData
    {
        [JsonProperty("disabled")]
        public bool Disabled { get; set; }
        
        [JsonProperty("edid")]
        private String _edid;

        /// <summary>
        /// _id also keys the profile's ShopItems map, which links this entry to the player's
        /// purchase counters and sale window.
        /// </summary>
        [JsonProperty("id")]
        private int _id;

        /// <summary>
        /// цена в внутриигровой валюте, виртуальная
        /// </summary>
        [JsonProperty("inAppPurchaseVirtualPrice")]
        public decimal InAppPurchaseVirtualPrice { get; set; }
        
        /// <summary>
        /// If either product id is non-empty, the entry counts as an in-app purchase, and Apply
        /// then skips charging the price.
        /// </summary>
        [JsonProperty("androidProductId")]
        public string AndroidProductId;

        [JsonProperty("iosProductId")]
        public string IosProductId;
        
        [JsonProperty("items")]
        public ItemStorage Items { get; set; }

        [JsonProperty("gift_items")]
        public ItemStorage GiftItems { get; set; }
        
        [JsonProperty("price")]
        public ItemStorage Price { get; set; }
        
        [JsonProperty("shieldLength")]
        public TimeSpan ShieldLength { get; set; }
        
        [JsonProperty("vipStatusLength")]
        public TimeSpan VipStatusLength { get; set; }
        
        /// <summary>
        /// StorageFillCurrency and StorageFillPercent work together: a positive percent grants that
        /// share of the player's capacity for this currency and charges for it in premium currency.
        /// </summary>
        [JsonProperty("storageFillCurrency")]
        public CurrencyItem StorageFillCurrency { get; set; }
        
        [JsonProperty("storageFillPercent")]
        public int StorageFillPercent { get; set; }
        
        [JsonProperty("unitTypeToActivate")]
        public string UnitTypeToActivate { get; set; }
        
        [JsonProperty("unitTypeToActivateLength")]
        public TimeSpan UnitTypeToActivateLength { get; set; }
        
        [JsonProperty("saleSettings")]
        public ShopDataSaleSettings SaleSettings { get; set; }

        [JsonProperty("openedForSale")]
        public bool OpenedForSale { get; set; }

        public bool IsInAppPurchase
        {
            get
            {
                return (!string.IsNullOrEmpty(AndroidProductId) || !string.IsNullOrEmpty(IosProductId));
            }
        }

        /// <summary>
        /// True only when the profile already holds state for this entry with at least one free
        /// purchase left; an entry the player has never touched is never free.
        /// </summary>
        public bool IsFree(PrivateProfile privateProfile)
        {
            ShopItemState state;
            if (privateProfile.ShopItems.TryGetValue(_id, out state))
            {
                return state.FreePurchases > 0;
            }
            
            return false;
        }
        
        /// <summary>
        /// Adds a premium charge for the storage-fill amount to the fixed Price; with no fill
        /// percent and no Price the result is an empty storage.
        /// </summary>
        public ItemStorage GetTotalPrice(PrivateProfile privateProfile)
        {
            ItemStorage totalPrice = new ItemStorage();

            if (StorageFillPercent > 0)
            {
                int currencyAmount = 0;
                int premiumAmount = 0;
                ComputeAmounts(privateProfile, StorageFillCurrency, out currencyAmount, out premiumAmount);

                // Only the premium equivalent is charged here; Apply grants the currency amount
                // itself.
                totalPrice.Add(CurrencyItem.Premium, premiumAmount);
            }

            if (Price != null)
            {
                totalPrice.Add(Price);
            }

            return totalPrice;
        }
        
        /// <summary>
        /// The free flag only skips charging; the purchase cap, the sale window and the
        /// free-purchase counter are still checked and updated.
        /// </summary>
        public void Apply(PrivateProfile privateProfile, bool free = false)
        {
            // This check runs before anything is spent or changed, so an unknown unit type leaves
            // the profile untouched.
            if (!string.IsNullOrEmpty(UnitTypeToActivate))
            {
                if (Balance.UnitsBalance.GetData(UnitTypeToActivate) == null)
                {
                    throw new Exception(string.Format("unknown UnitTypeToActivate: {0}", UnitTypeToActivate));
                }
            }

            ItemStorage totalPrice = GetTotalPrice(privateProfile);
            ItemStorage totalItems = new ItemStorage();

            if (Items != null)
                totalItems.Add(Items); //Dobavljaet facet predmeta icz magazina v resultat privatnogo profila

            if (StorageFillPercent > 0)
            {
                int currencyAmount;
                int premiumAmount;
                ComputeAmounts(privateProfile, StorageFillCurrency, out currencyAmount, out premiumAmount);

                totalItems.Add(StorageFillCurrency, currencyAmount);
            }

            // The Spend callback tags the spend record with the shop source and this entry's id;
            // when Spend returns false the purchase stops here with an exception, before any
            // purchase state is recorded.
            if (!IsInAppPurchase && !free && !privateProfile.Spend(totalPrice, statBuilder => statBuilder.Append("cs", "shp").Append("itm", GetId())))
            {
                throw new Exception("not enough money");
            }

            privateProfile.ShopItems.AddOrUpdate(_id, shopItemState =>
                {
                    // Rejects the purchase once the committed count reaches the cap; with
                    // MaxPurchaseCount 3, the fourth purchase throws.
                    if (SaleSettings != null && shopItemState.CommitedPurchases >= SaleSettings.MaxPurchaseCount)
                    {
                        throw new Exception("can't make purchase, MaxPurchaseCount violation");
                    }

                    // A zero start and end time means there is no sale window; otherwise the
                    // current think time must lie inside it, and both ends count as inside.
                    if (shopItemState.SaleStartTime.Seconds != 0 || shopItemState.SaleEndTime.Seconds != 0)
                    {
                        if (privateProfile.CurrentThinkTime < shopItemState.SaleStartTime ||
                            privateProfile.CurrentThinkTime > shopItemState.SaleEndTime)
                        {
                            throw new Exception("sale is not active");
                        }
                    }

                    // IsFree checks the stored state for this id; when it reports a free purchase
                    // left, one is taken from the state being updated.
                    if (IsFree(privateProfile))
                    {
                        shopItemState.FreePurchases--;
                    }

                    shopItemState.CommitedPurchases++;
                    shopItemState.LastPurchaseTime = privateProfile.CurrentThinkTime;

                    return shopItemState;
                });

            bool needUpdate = false;

            // The shield end time grows from the later of now and the current end. With now at
            // 1000 s, a shield ending at 900 s and a 3600 s length, the end becomes 4600 s; a
            // shield ending at 2000 s becomes 5600 s.
            if (ShieldLength.ToNetTime().Seconds > 0)
            {
                if (privateProfile.ShieldDeactivationTime < privateProfile.CurrentThinkTime.Seconds)
                {
                    privateProfile.ShieldDeactivationTime = privateProfile.CurrentThinkTime.Seconds;
                }
                
                privateProfile.ShieldDeactivationTime += ShieldLength.ToNetTime().Seconds;
                needUpdate = true;
            }

            // VIP time stacks the same way as the shield, and each ContractBase component found
            // through the map manager is told how much VIP time was added.
            if (VipStatusLength.ToNetTime().Seconds > 0)
            {
                if (privateProfile.VipStatusDeactivationTime < privateProfile.CurrentThinkTime.Seconds)
                {
                    privateProfile.VipStatusDeactivationTime = privateProfile.CurrentThinkTime.Seconds;
                }

                privateProfile.VipStatusDeactivationTime += VipStatusLength.ToNetTime().Seconds;
                
                foreach (var contractBase in privateProfile.MapManager.NetManagerIndex.FindComponents<ContractBase>())
                {
                    contractBase.OnVipExtended(VipStatusLength.ToNetTime());
                }

                needUpdate = true;
            }

            // Reuses this unit type's activation record or creates one, then extends its
            // expiration from the later of now and the current expiration.
            if (!string.IsNullOrEmpty(UnitTypeToActivate))
            {
                var unitActivationState = privateProfile.UnitActivationStates.Find(x => x.UnitType == UnitTypeToActivate);

                if (unitActivationState == null)
                {
                    unitActivationState = new UnitActivationState();
                    privateProfile.UnitActivationStates.Add(unitActivationState);
                }

                unitActivationState.UnitType = UnitTypeToActivate;

                if (unitActivationState.ExpirationTime < privateProfile.CurrentThinkTime)
                {
                    unitActivationState.ExpirationTime = privateProfile.CurrentThinkTime;
                }

                unitActivationState.ExpirationTime += UnitTypeToActivateLength.ToNetTime();
            }
            
            // Grants the fixed items plus the storage-fill currency, tagged with the shop source.
            privateProfile.Add("shp", totalItems);

            // Each gift entry becomes one gift per unit of its count, each holding a single item,
            // so a count of 3 creates three gifts; the message variable names this entry by its
            // edid.
            if (GiftItems != null)
            {
                foreach (var gift in GiftItems.Items)
                {
                    for (int i = 0; i < gift.Value; i++)
                    {
                        privateProfile.Gifts.Add(new Gift
                        {
                            CreationTime = privateProfile.CurrentThinkTime,
                            ExpirationTime = Time.FromSeconds(0),
                            Items = new ItemStorage(gift.Key, 1),
                            Message = "gifts/shop_gift",
                            Variables = new System.Collections.Generic.List<KeyValuePair<string, object>>{ new KeyValuePair<string, object>("%name%", string.Format("$shop_item_{0}$", GetEdid())) }
                        });
                    }
                }
            }

            // The database write happens only when the shield or VIP timer changed and a system
            // context is present.
            if (needUpdate && privateProfile.SystemContext != null)
            {
                privateProfile.SystemContext.UpdateDynamicProfileInDatabase();
            }
        }
        
        /// <summary>
        /// Sets currencyAmount to StorageFillPercent of the profile's capacity for the currency,
        /// capped by free space, and premiumAmount to its premium cost. With capacity 1000 and 30
        /// percent that is 300, but with 800 already stored only 200 is free, so currencyAmount
        /// becomes 200.
        /// </summary>
        public void ComputeAmounts(PrivateProfile profile, CurrencyItem currency, out int currencyAmount, out int premiumAmount)
        {
            int totalStorageAmount = profile.Capacity.GetItemCount(currency);

            // Integer math truncates: a capacity of 999 at 30 percent gives 29970 / 100 = 299.
            currencyAmount = totalStorageAmount * StorageFillPercent / 100;

            int freeStorageAmount = totalStorageAmount - profile.Items.GetItemCount(currency);
	        currencyAmount = MathLib.Math.Clamp(currencyAmount, 0, freeStorageAmount);

            premiumAmount = CurrencyItem.ResourcesToPremium(currency, currencyAmount);
        }

        #region Implementation of IGenericBalanceData

        public string GetEdid()
        {
            return _edid;
        }

        public int GetId()
        {
            return _id;
        }

        public void SetId(int id)
        {
            _id = id;
        }

        public void SetEdid(string edid)
        {
            _edid = edid;
        }

        /// <summary>
        /// Sets only the edid; every other field keeps its default.
        /// </summary>
        public void FillSampleData()
        {
            _edid = "test";
        }

        #endregion
    }

    /// <summary>
    /// Both lookups return the first matching entry in Data, so IsPremiumUnit is true when any shop
    /// entry activates the given unit type.
    /// </summary>
    public class ShopDataCollection : GenericBalanceHolder<ShopData>
    {
        public bool IsPremiumUnit(string unitType)
        {
            return Data.Find(x => x.UnitTypeToActivate == unitType) != null;
        }

        public ShopData FindShopItemForPremiumUnit(string unitType)
        {
            return Data.Find(x => x.UnitTypeToActivate == unitType);
        }
    }
}

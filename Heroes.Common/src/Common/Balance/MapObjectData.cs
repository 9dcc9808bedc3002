/*
 * Describes one level of one map object type as read from JSON. It covers production, boost,
 * storage capacity, upgrade price and time, unit and wall unlocks, army slots, a battle sequence,
 * an online PvP bet, and a gambling-probability increase. Type and Level are marked JsonIgnore, so
 * other code must set them. Several fields are left out of written JSON when null, and the two
 * army-slot counts are left out when zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Balance
{
	public class MapObjectData : IGenericBalanceDataWithLevel
	{
        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        [JsonProperty("edid")]
        public string Edid { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonIgnore]
        public string Type { get; set; }

        /// <summary>
        /// Not read from JSON; holder lookups such as GetData(type, level) and GetMaxAvailableLevel
        /// work with this value.
        /// </summary>
        [JsonIgnore]
        public int Level { get; set; }

        /// <summary>
        /// When null, the value is not written to JSON.
        /// </summary>
        [JsonProperty("productionCapacity", NullValueHandling = NullValueHandling.Ignore)]
        public ItemStorage ProductionCapacity { get; set; }

        [JsonProperty("productionPerHour")]
        public ItemStorage ProductionPerHour { get; set; }

        [JsonProperty("boostPrice")]
        public ItemStorage BoostPrice { get; set; }

        [JsonProperty("boostDuration")]
        public Time BoostDuration { get; set; }

        [JsonProperty("boostMultiplier")]
        public decimal BoostMultiplier { get; set; }

        [JsonProperty("boostMinThLevel")]
        public decimal BoostMinThLevel { get; set; }

        [JsonProperty("capacity", NullValueHandling = NullValueHandling.Ignore)]
        public ItemStorage Capacity { get; set; }

        [JsonProperty("upgradePrice", NullValueHandling = NullValueHandling.Ignore)]
        public ItemStorage UpgradePrice { get; set; }

        [JsonProperty("upgradeTime", NullValueHandling = NullValueHandling.Ignore)]
        public Time? UpgradeTime { get; set; }

        /// <summary>
        /// A public field, not a property; JsonProperty still maps it. GetMaxAvailableLevel stops
        /// climbing levels when this exceeds the given townhall level.
        /// </summary>
        [JsonProperty("requiredTownhallLevel")]
        public int RequiredTownhallLevel;

        [JsonProperty("unitsUnlock")]
        public List<string> UnitsUnlock { get; set; }

        [JsonProperty("wallLevelUnlock")]
        public int WallLevelUnlock { get; set; }

        [JsonProperty("exp")]
        public int Exp { get; set; }

        /// <summary>
        /// DefaultValue(0) together with DefaultValueHandling.Ignore keeps a zero count out of
        /// written JSON.
        /// </summary>
        [JsonProperty("availableArmySlots", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0)]
        public int AvailableArmySlots { get; set; }

        [JsonProperty("availableArmySlotCapacity", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0)]
        public int AvailableArmySlotCapacity { get; set; }

        [JsonProperty("armyCapacity")]
        public int ArmyCapacity { get; set; }

        /// <summary>
        /// Each entry pairs an army with its reward.
        /// </summary>
        [JsonProperty("battleSequence")]
        public List<BattleInSequence> BattleSequence { get; set; }

        [JsonProperty("donateRequestSize")]
        public int DonateRequestSize { get; set; }

        [JsonProperty("showInCreateBuildingWindow")]
        public bool ShowInCreateBuildingWindow { get; set; }

        /// <summary>
        /// Read from arena levels by GetOnlinePvpBetById, where bet id n is stored on arena level n
        /// + 1.
        /// </summary>
        [JsonProperty("onlinePvpBet")]
        public OnlinePvpBet OnlinePvpBet { get; set; }

        /// <summary>
        /// Read from the arena's current level by GamblingGameBalance and multiplied by the number
        /// of games played.
        /// </summary>
        [JsonProperty("gamblingGameProbabilityIncrease")]
        public decimal GamblingGameProbabilityIncrease { get; set; }

        #region IGenericBalanceHolder implementation

        public string GetEdid()
        {
            return this.Edid;
        }

        public int GetId()
        {
            return this.Id;
        }

        public void SetId(int id)
        {
            this.Id = id;
        }

        public void SetEdid(string edid)
        {
            this.Edid = edid;
        }
        #endregion


        /// <summary>
        /// Sample first-level record with gold-only production, capacity and upgrade price, one
        /// unlocked unit, and one empty battle-sequence entry; Type stays null.
        /// </summary>
        public void FillSampleData()
        {
            Level = 1;
            Edid = "hall_1";
            ProductionPerHour = new ItemStorage();
            ProductionPerHour.SetItemCount(CurrencyItem.Gold, 100);

            Capacity = new ItemStorage();
            Capacity.SetItemCount(CurrencyItem.Gold, 200);

            UpgradePrice = new ItemStorage();
            UpgradePrice.SetItemCount(CurrencyItem.Gold, 100);

            UpgradeTime = Time.FromSeconds(60);

            UnitsUnlock = new List<string>();
            UnitsUnlock.Add("archer_1");

            BattleSequence = new List<BattleInSequence>();
            BattleSequence.Add(new BattleInSequence { Army = new List<ArmyElement>(), Reward = new ItemStorage() });
        }
    }
}

/*
 * Defines gambling-game cards as indexed balance records and a holder for them with game-wide
 * settings. The play price starts from a gold price looked up by the home town's level. It is
 * multiplied by a scaler picked by how many games the profile has played, then passed through
 * LimitToCapacity with the profile's capacity. The extra card probability grows linearly with
 * games played. Availability depends on the arena's owner component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class GamblingGameCard: IGenericBalanceData
    {
        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        [JsonProperty("edid")]
        public string Edid { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("reward")]
        public ItemStorage Reward { get; set; }

        /// <summary>
        /// Starting probability of the card; GetAdditionalProbability supplies the amount that
        /// grows with games played.
        /// </summary>
        [JsonProperty("initialProbability")]
        public decimal InitialProbability { get; set; }

        [JsonProperty("probabilityIncreaseOnPlay")]
        public decimal ProbabilityIncreaseOnPlay { get; set; }

        [JsonProperty("weight")]
        public int Weight { get; set; }

        [JsonProperty("notifyToGlobalChat")]
        public bool NotifyToGlobalChat { get; set; }

        public string GetEdid()
        {
            return Edid;
        }

        public int GetId()
        {
            return Id;
        }

        public void SetId(int id)
        {
            Id = id;
        }

        public void SetEdid(string edid)
        {
            Edid = edid;
        }

        /// <summary>
        /// Sets only the edid, so numeric fields keep their defaults and Reward stays null.
        /// </summary>
        public void FillSampleData()
        {
            Edid = "default";
        }
    }

    public class GamblingGameBalance : GenericBalanceHolder<GamblingGameCard>
    {
        /// <summary>
        /// Gold price of one play at a given townhall level.
        /// </summary>
        public class TownhallData
        {
            [JsonProperty("goldPrice")]
            public int GoldPrice { get; set; }
        }

        [JsonArray]
        public class ThLevelsDict: Dictionary<int, TownhallData>
        {
        }

        [JsonProperty("rewardExpirationTime")]
        public TimeSpan RewardExpirationTime { get; set; }

        [JsonProperty("freeGamblingGameRefreshPeriod")]
        public TimeSpan FreeGamblingGameRefreshPeriod { get; set; }

        [JsonProperty("townhallLevels")]
        public ThLevelsDict TownhallLevels { get; set; }

        [JsonProperty("priceScalers")]
        public List<decimal> PriceScalers { get; set; }

        [JsonProperty("cardsInGame")]
        public int CardsInGame { get; set; }

        public bool IsGameAvailable(PrivateProfile privateProfile)
        {
            // The game is available only when the arena's owner component reports IsMineWithZone.
            return privateProfile.MapManager.Arena.GetComponent<OwnerComponent>().IsMineWithZone();
        }

        public ItemStorage GetPlayPrice(PrivateProfile privateProfile)
        {
            // Throws KeyNotFoundException if the home town's level has no entry in TownhallLevels.
            TownhallData townhallData = TownhallLevels[privateProfile.MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level];
            ItemStorage res = new ItemStorage(CurrencyItem.Gold, townhallData.GoldPrice);
            // The last scaler is the fallback once games played reach the list length. Example:
            // scalers [1, 1.5, 2] give 1.5 after one game and 2 after five. An empty list throws
            // here.
            decimal scaler = PriceScalers[PriceScalers.Count - 1];
            if (privateProfile.GamblingGamesPlayed < PriceScalers.Count)
                scaler = PriceScalers[privateProfile.GamblingGamesPlayed];
            var res2 = res.Multiply(scaler);
            res2.LimitToCapacity(privateProfile.Capacity);
            return res2;
        }

        public decimal GetAdditionalProbability(PrivateProfile privateProfile)
        {
            // Example: an arena-level increase of 0.02 and 3 games played give 0.06.
            return privateProfile.MapManager.Arena.GetComponent<TypeLevelComponent>().BalanceData.GamblingGameProbabilityIncrease * privateProfile.GamblingGamesPlayed;
        }


        public override void BuildSelfIndex()
        {
            base.BuildSelfIndex();
        }
    }
}

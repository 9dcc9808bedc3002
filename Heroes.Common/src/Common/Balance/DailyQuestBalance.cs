/*
 * Declares the JSON shape of the daily-quest settings: per-rarity scalers, rewards, cooldowns and
 * weights keyed by rarity number, per-townhall-level base rewards, and the skip price with its
 * free-skip refresh period. TutorialDailyQuest pairs an edid string with a rarity number.
 */
namespace Heroes.Common.Balance
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;
    using Heroes.Common.Game;

    public class DailyQuestBalance
    {
        /// <summary>
        /// [JsonArray] makes Json.NET read and write this dictionary as a JSON array of entries
        /// rather than as an object with string keys.
        /// </summary>
        [JsonArray]
        public class RaritiesDict : Dictionary<int, Rarity> { }

        [JsonProperty("rarities")]
        public RaritiesDict Rarities { get; set; }

        /// <summary>
        /// Also marked [JsonArray], so townhall levels are serialized as an array of entries, the
        /// same way as the rarities.
        /// </summary>
        [JsonArray]
        public class ThLevelsDict : Dictionary<int, TownhallData> { }

        [JsonProperty("townhallLevels")]
        public ThLevelsDict TownhallLevels { get; set; }

        public class Rarity
        {
            [JsonProperty("goalScaler")]
            public decimal GoalScaler { get; set; }

            [JsonProperty("gameEventReward")]
            public int GameEventReward { get; set; }

            [JsonProperty("goldRewardScaler")]
            public decimal GoldRewardScaler { get; set; }

            [JsonProperty("premiumRewardScaler")]
            public decimal PremiumRewardScaler { get; set; }

            [JsonProperty("cooldownAfterComplete")]
            public TimeSpan CooldownAfterComplete { get; set; }

            [JsonProperty("probabilityWeight")]
            public int ProbabilityWeight { get; set; }

            [JsonProperty("maxCountAtSameTime")]
            public int MaxCountAtSameTime { get; set; }
        }

        public class TownhallData
        {
            [JsonProperty("goldReward")]
            public decimal GoldReward;

            [JsonProperty("premiumReward")]
            public decimal PremiumReward;
        }

        [JsonProperty("skipPrice")]
        public ItemStorage SkipPrice { get; set; }

        [JsonProperty("freeSkipRefreshPeriod")]
        public TimeSpan FreeSkipRefreshPeriod { get; set; }

    }

    public class TutorialDailyQuest
    {
        [JsonProperty("edid")]
        public string Edid;

        [JsonProperty("rarity")]
        public int Rarity;
    }
}

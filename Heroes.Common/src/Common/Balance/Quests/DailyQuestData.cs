/*
 * Optional daily-quest settings read from JSON: rarity bounds, townhall level bounds and a list of
 * goals per townhall level. Each bound is nullable, so a field missing from the JSON stays null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Balance.Quests
{
    public class DailyQuestData
    {
        [JsonProperty("minRarity")]
        public int? MinRariry { get; set; }

        [JsonProperty("maxRarity")]
        public int? MaxRariry { get; set; }
        [JsonProperty("minTownhallLevel")]
        public int? MinTownhallLevel { get; set; }
        [JsonProperty("maxTownhallLevel")]
        public int? MaxTownhallLevel { get; set; }
        [JsonProperty("goalsByThLevel")]
        public List<int> GoalsByThLevel { get; set; }
    }
}

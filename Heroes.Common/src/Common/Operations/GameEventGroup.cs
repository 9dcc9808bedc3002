/*
 * Settings for one group of a game event: a reward per place, rewards paired with score values,
 * and named values for the text.
 */
using System.Collections.Generic;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Heroes.Common.Game;

namespace Heroes.Common.Operations
{
    public class GameEventGroup
    {
        [JsonProperty]
        public string Group { get; set; }

        [JsonProperty]
        public List<ItemStorage> RewardsByPlace { get; set; }

        [JsonProperty]
        public List<KeyValuePair<long, ItemStorage>> RewardsByScore { get; set; }

        [JsonProperty]
        public List<KeyValuePair<string, object>> TextVariables { get; set; }
    }
}

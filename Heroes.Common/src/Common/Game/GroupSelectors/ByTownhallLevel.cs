/*
 * Splits a game event's players into groups by town hall level, and builds each group's reward
 * tables and display text. The groups come from JSON as minimum-level thresholds with score and
 * reward multipliers, and are sorted ascending after deserialization. GetPlayerGroup and GetGroups
 * both depend on that order. The group key in both is the threshold level written as a string.
 */
using System;
using System.Collections.Generic;

using Heroes.Common.Balance;
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;

using Newtonsoft.Json;

namespace Heroes.Common.Game.GroupSelectors
{
    public class ByTownhallLevel : GroupSelector
    {
        /// <summary>
        /// One group: the lowest town hall level that enters it, plus the multipliers applied to
        /// score thresholds and rewards.
        /// </summary>
        public class GroupDesc
        {
            [JsonProperty("townhallLevelToEnter")]
            public int TownhallLevelToEnter { get; set; }

            [JsonProperty("scoreScaler")]
            public decimal ScoreScaler { get; set; }

            [JsonProperty("rewardScaler")]
            public decimal RewardScaler { get; set; }
        }

        /// <summary>
        /// Read from the JSON key "Groups".
        /// </summary>
        [JsonProperty(PropertyName = "Groups")]
        public List<GroupDesc> TownhallLevels { get; set; }
        

        /// <summary>
        /// Reads the level of the home town's TypeLevelComponent from the PrivateProfile in the
        /// context; the player's level must reach at least the lowest threshold to get a group.
        /// </summary>
        public override string GetPlayerGroup(IQuestExecutionContext context)
        {
            var playerData = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
            var thLevel = playerData.MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level;
            // With thresholds 1, 5 and 10, a level of 7 matches 1 and 5, and FindLast on the
            // sorted list picks "5".
            return TownhallLevels.FindLast(x => thLevel >= x.TownhallLevelToEnter).TownhallLevelToEnter.ToString(); // thLvlToGroup
        }
        
        /// <summary>
        /// Builds one GameEventGroup per threshold, keyed the same way GetPlayerGroup names groups.
        /// </summary>
        public override List<GameEventGroup> GetGroups()
        {
            var groups = new List<GameEventGroup>();
            for (int i = 0; i < TownhallLevels.Count; i++)
            {
                var g = new GameEventGroup() { Group = TownhallLevels[i].TownhallLevelToEnter.ToString() };
                g.RewardsByScore = new List<KeyValuePair<long, ItemStorage>>();
                foreach(var item in _gameEventData.RewardsByScore)
                {
                    // Each base score threshold is multiplied by ScoreScaler and truncated to int:
                    // 1000 at 1.5 becomes 1500.
                    g.RewardsByScore.Add(new KeyValuePair<long, ItemStorage>((int)(item.Key * TownhallLevels[i].ScoreScaler), item.Value));
                }

                g.RewardsByPlace = new List<ItemStorage>();
                foreach(var item in _gameEventData.RewardsByPlace)
                {
                    // Rewards are cloned before scaling so the shared base rewards stay unchanged.
                    g.RewardsByPlace.Add(item.Clone().Multiply(TownhallLevels[i].RewardScaler));
                }

                g.TextVariables = new List<KeyValuePair<string, object>>();
                string text;
                // With thresholds 5 and 10 the text is "5 - 9"; if the next threshold is only one
                // higher, or this is the last group, only "5" is shown.
                if (i + 1 < TownhallLevels.Count && TownhallLevels[i+1].TownhallLevelToEnter - TownhallLevels[i].TownhallLevelToEnter > 1)
                {
                    text = string.Format("{0} - {1}", TownhallLevels[i].TownhallLevelToEnter, TownhallLevels[i+1].TownhallLevelToEnter - 1);
                }
                else
                {
                    text = string.Format("{0}", TownhallLevels[i].TownhallLevelToEnter);
                }
                g.TextVariables.Add(new KeyValuePair<string, object>("%townhall_level%", text));

                groups.Add(g);
            }
            return groups;
        }

        /// <summary>
        /// Runs once deserialization has filled the list. The ascending order is needed both for
        /// FindLast in GetPlayerGroup and for reading the next element as the upper bound in
        /// GetGroups.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // FIX данные в файле выгрузки не отсортированы по возрастанию левелов ТХ, чтобы вернуть данные к нужному порядку, добавляем этот метод
            TownhallLevels.Sort((GroupDesc l, GroupDesc r) => { return l.TownhallLevelToEnter.CompareTo(r.TownhallLevelToEnter); });
        }
    }
}

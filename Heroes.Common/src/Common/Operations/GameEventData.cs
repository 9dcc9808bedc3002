/*
 * Carries one game event as JSON-serialized data: its id, a span from StartTime to EndTime, the
 * IsFinilized flag, what it shows (image, text and the text's variables) and its groups.
 */
using System.Collections.Generic;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Heroes.Common.Game;

namespace Heroes.Common.Operations
{
	public class GameEventData
	{
        /// <summary>
        /// A variable name shared by every instance; being static, it is not serialized with an
        /// event.
        /// </summary>
        public static string ForceShowGamblingGameButtonVariable = "ForceShowGamblingGameButton";

        [JsonProperty]
        public long Id { get; set; }

        [JsonProperty]
        public Time StartTime { get; set; }

        [JsonProperty]
        public Time EndTime { get; set; }

        [JsonProperty]
        public bool IsFinilized { get; set; }

        [JsonProperty]
        public string Edid { get; set; }

        [JsonProperty]
        public string ImageName { get; set; }

        [JsonProperty]
        public string TextName { get; set; }

        [JsonProperty]
        public List<KeyValuePair<string, object>> TextVariables { get; set; }

        [JsonProperty]
        public List<GameEventGroup> Groups { get; set; }
	}
}

/*
 * Event message with updated game events, the ids of removed events, and score records that give
 * each score and place by id and group.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
	public class GameEventListEvent : IOperation
	{
        public int Code { get { return 190; } }

		[JsonProperty]
		public List<GameEventData> Updated { get; set; }

		[JsonProperty]
		public List<long> Removed { get; set; }

        [JsonProperty]
        public List<GameEventPlayerScoreData> ScoreData { get; set; }
    }
}

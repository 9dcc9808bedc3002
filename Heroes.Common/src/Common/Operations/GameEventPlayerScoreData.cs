/*
 * Score record for one id and group that holds the score value and the place reached;
 * GameEventListEvent carries a list of these.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Heroes.Common.Game;

namespace Heroes.Common.Operations
{
    public class GameEventPlayerScoreData
    {
        [JsonProperty]
        public long Id { get; set; }

        [JsonProperty]
        public string Group { get; set; }

        [JsonProperty]
        public long Score { get; set; }

        [JsonProperty]
        public int Place { get; set; }
    }
}

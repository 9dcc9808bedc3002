/*
 * Request message for one page of a leaderboard, picked by string id and group, with Offset and
 * Count choosing the page.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class GetLeaderboardRequest : IOperation
    {
        public int Code { get { return 210; } }

        [JsonProperty]
        public string Id { get; set; }

        [JsonProperty]
        public string Group { get; set; }

        [JsonProperty]
        public int Offset { get; set; }

        [JsonProperty]
        public int Count { get; set; }
    }
}

/*
 * Declares the request and response messages for league tables, the online rating and its top
 * players. Requests 70, 73 and 74 name what to fetch. The responses carry the table, the caller's
 * score with a list of entries, or a top list. OnlineRatingEntry is the row shared by both online
 * rating responses.
 */
using System.Collections.Generic;
using Heroes.Common.Game;
using Newtonsoft.Json;
using Heroes.Common.Balance;
using Heroes.Common.Ratings;

namespace Heroes.Common.Operations
{
    public class GetLeagueTableRequest : IOperation
    {
        public int Code
        {
            get { return 70; }
        }

        /// <summary>
        /// Selects the table that comes back in GetLeagueTableResponse.Table.
        /// </summary>
        [JsonProperty]
        public long TableId { get; set; }
    }

    public class GetLeagueTableResponse
    {
        [JsonProperty]
        public LeagueTable Table { get; set; }
    }

    public class OnlineRatingEntry
    {
        [JsonProperty]
        public long PlayerId { get; set; }
        [JsonProperty]
        public int Score { get; set; }
        [JsonProperty]
        public int HeroLevel { get; set; }
    }

    public class GetOnlineRatingRequest : IOperation
    {
        public int Code
        {
            get { return 73; }
        }
    }

    public class GetOnlineRatingResponse
    {
        [JsonProperty]
        public int TableId { get; set; }
        [JsonProperty]
        public int MyScore { get; set; }
        [JsonProperty]
        public List<OnlineRatingEntry> Data { get; set; }
    }

    public class GetOnlineRatingTopPlayersRequest : IOperation
    {
        public int Code
        {
            get { return 74; }
        }
    }

    public class GetOnlineRatingTopPlayersResponse
    {
        [JsonProperty]
        public List<OnlineRatingEntry> Data { get; set; }
    }
}

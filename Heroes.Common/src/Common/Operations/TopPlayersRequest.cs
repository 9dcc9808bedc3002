/*
 * Request 71 asks for the top players, and the response carries them as a list of LeagueEntry
 * rows.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Heroes.Common.Ratings;

namespace Heroes.Common.Operations
{
    public class GetTopPlayersRequest : IOperation
    {
        public int Code
        {
            get { return 71; }
        }
    }

    public class GetTopPlayersResponse
    {
        [JsonProperty]
        public List<LeagueEntry> Data { get; set; }
    }
}

using System.Collections.Generic;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Ratings
{
    /// <summary>
    /// The league table the player competes in until EndTime (GetLeagueTableResponse).
    /// </summary>
    public class LeagueTable
    {
        /// <summary>
        /// index of the league in LeagueBalance.Leagues
        /// </summary>
        [JsonProperty]
        public int League { get; set; }
        /// <summary>
        /// name of the table among the tables of that league
        /// </summary>
        [JsonProperty]
        public string Division { get; set; }
        [JsonProperty]
        public Time EndTime { get; set; }
        /// <summary>
        /// the players of the table; CommonLogic sorts them by Score, highest first
        /// </summary>
        [JsonProperty]
        public List<LeagueEntry> Data { get; set; }
    }
}

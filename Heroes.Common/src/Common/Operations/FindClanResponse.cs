/*
 * Clan search results: FindClanResponse lists ClanInfo entries. Each entry holds the clan's id,
 * settings, current and maximum member counts, and a ClanSummary with its score and the numbers of
 * attacks and defences won.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class ClanSummary
    {
        [JsonProperty]
        public int Score { get; set; }
        [JsonProperty]
        public int AttacksWon { get; set; }
        [JsonProperty]
        public int DefencesWon { get; set; }
    }

	public class ClanInfo
	{
		[JsonProperty]
		public long Id { get; set; }

		[JsonProperty]
		public ClanSettings Settings { get; set; }

		[JsonProperty]
		public int UsersCount { get; set; }

		[JsonProperty]
		public int MaxUsersCount { get; set; }

	    [JsonProperty]
	    public ClanSummary Summary { get; set; }
	}

	public class FindClanResponse
	{
		[JsonProperty]
		public List<ClanInfo> Clans { get; set; }
	}
}

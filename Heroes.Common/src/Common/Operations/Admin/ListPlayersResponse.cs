/*
 * Admin reply holding a list of players, each given by id, name and an online flag, all serialized
 * through explicit JsonProperty attributes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Operations.Admin
{
	public class ListPlayersResponse
	{
		public struct PlayerData
		{
			[JsonProperty]
			public long Id { get; set; }

			[JsonProperty]
			public string Name { get; set; }

			[JsonProperty]
			public bool IsOnline { get; set; }
		}

		[JsonProperty]
		public System.Collections.Generic.List<PlayerData> Players { get; set; }
	}
}

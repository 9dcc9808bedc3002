/*
 * Event with code 62 that carries a list of player ids alongside a list of PlayerInfo records.
 */
using System.Collections.Generic;
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
	public class PlayerInfoEvent : IOperation
	{
		public int Code
		{
			get { return 62; }
		}

		[JsonProperty]
		public List<long> PlayerIds;

		[JsonProperty]
		public List<PlayerInfo> Infos;
	}
}

/*
 * Admin operation with code 1005 that sends a player id and two Time values, one for the chat ban
 * and one for the game ban.
 */
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations.Admin
{
	public class BanPlayerRequest : IOperation
	{
		[JsonProperty]
		public long PlayerId { get; set; }

		[JsonProperty]
		public Heroes.Common.NetworkFramework.Time BannedFromChatUntil { get; set; }

		[JsonProperty]
		public Heroes.Common.NetworkFramework.Time BannedFromGameUntil { get; set; }

		public int Code
		{
			get { return 1005; }
		}
	}
}

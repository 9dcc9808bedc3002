/*
 * Admin reply listing a player's auth entries, each a username with its provider, plus the chat
 * and game ban times; it is a plain data class with no operation code.
 */
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations.Admin
{
	public class GetPlayerInfoResponse
	{
		public struct AuthData
		{
			[JsonProperty]
			public string Username { get; set; }

			[JsonProperty]
			public AuthServiceProvider AuthProvider { get; set; }
		}

		[JsonProperty]
		public System.Collections.Generic.List<AuthData> AuthDatas { get; set; }

		[JsonProperty]
		public Heroes.Common.NetworkFramework.Time BannedFromChatUntil { get; set; }

		[JsonProperty]
		public Heroes.Common.NetworkFramework.Time BannedFromGameUntil { get; set; }
	}
}

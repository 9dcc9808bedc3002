/*
 * Admin operation with code 1004 that sends a player id together with a username, a password and
 * an auth provider.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations.Admin
{
	public class AddAuthRequest : IOperation
	{
		public int Code
		{
			get { return 1004; }
		}

		[JsonProperty]
		public long PlayerId { get; set; }

		[JsonProperty]
		public string Username { get; set; }

		[JsonProperty]
		public string Password { get; set; }

		[JsonProperty]
		public AuthServiceProvider AuthProvider { get; set; }
	}
}

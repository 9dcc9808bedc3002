/*
 * Operation with code 5 that sends an auth provider together with an auth token.
 */
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Operations
{
	public class LinkProfileRequest : IOperation
	{
		[JsonProperty]
		public AuthServiceProvider AuthServiceProvider { get; set; }
		
		[JsonProperty]
		public string AuthToken { get; set; }

		public int Code
		{
			get { return 5; }
		}
	}
}

/*
 * Operation with code 28 that sends only an auth provider.
 */
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Operations
{
	public class UnlinkProfileRequest : IOperation
	{
		[JsonProperty]
		public AuthServiceProvider AuthServiceProvider { get; set; }

		public int Code
		{
			get { return 28; }
		}
	}
}

/*
 * Admin operation with code 1003 that sends a single player id.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations.Admin
{
	public class GetPlayerInfoRequest : IOperation
	{
		public int Code
		{
			get { return 1003; }
		}

		[JsonProperty]
		public long PlayerId { get; set; }
	}
}

/*
 * Admin operation with code 1002 that carries two player ids.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations.Admin
{
	public class SwapPlayersRequest : IOperation
	{
		public int Code
		{
			get { return 1002; }
		}

		[JsonProperty]
		public long PlayerId1 { get; set; }

		[JsonProperty]
		public long PlayerId2 { get; set; }
	}
}

/*
 * Admin operation with code 1006 that sends a Gift along with the target player id.
 */
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations.Admin
{
	public class AddGiftRequest : IOperation
	{
		[JsonProperty]
		public long PlayerId { get; set; }

		[JsonProperty]
		public Gift Gift { get; set; }

		public int Code
		{
			get { return 1006; }
		}
	}
}

/*
 * Request message that gives one Unit to the donation request with DonateId; its nested
 * full-request exception derives from TempErrorException.
 */
using Newtonsoft.Json;
using Heroes.Common.Game;
using Heroes.Common.Balance;

namespace Heroes.Common.Operations
{
	public class DonateUnits : IOperation
	{
		public int Code { get { return 108; } }
		
		[JsonProperty]
		public long DonateId { get; set; }
		
		[JsonProperty]
		public Unit Unit { get; set; }

		public class DonateRequestIsFullException : TempErrorException {}
	}
}

/*
 * Event with code 7 that carries a server Time value from the NetworkFramework namespace.
 */
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
	public class TimeSyncEvent : IOperation
	{
		public int Code
		{
			get
			{
				return 7;
			}
		}

		[JsonProperty]
		public Heroes.Common.NetworkFramework.Time ServerTime { get; set; }
	}
}

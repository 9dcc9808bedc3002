/*
 * Json-serialized purchase state for one shop item: counts of free and committed purchases, plus
 * times for the last purchase, the sale window and the next showing.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using System;

namespace Heroes.Common.Game
{
	public class ShopItemState
	{
		[JsonProperty("freePurchases")]
		public Int32 FreePurchases { get; set; }

		[JsonProperty("commitedPurchases")]
		public Int32 CommitedPurchases { get; set; }

		[JsonProperty("lastPurchaseTime")]
		public Time LastPurchaseTime { get; set; }

		[JsonProperty("saleStartTime")]
		public Time SaleStartTime { get; set; }

		[JsonProperty("saleEndTime")]
		public Time SaleEndTime { get; set; }

		[JsonProperty("nextShowTime")]
		public Time NextShowTime { get; set; }
	}
}

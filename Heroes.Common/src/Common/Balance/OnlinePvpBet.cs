/*
 * Maps the stake of an online PvP match and an extra experience value from JSON.
 */
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
	public class OnlinePvpBet
	{
        [JsonProperty("amount")]
		public ItemStorage Amount { get; set; }

        [JsonProperty("additionalExp")]
		public decimal AdditionalExp { get; set; }
	}
}

/*
 * Maps a bonus from JSON: its type, a decimal amount, and its duration read as a TimeSpan.
 */
using System;
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class Bonus
    {
        [JsonProperty("bonusType")]
        public BonusType BonusType { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("length")]
        public TimeSpan Length { get; set; }
    }
}

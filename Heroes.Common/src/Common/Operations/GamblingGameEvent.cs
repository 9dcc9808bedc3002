/*
 * Event message that lists the gambling game cards, each a balance id with a decimal probability;
 * PlayGamblingGameResponse embeds it as the game state.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class GamblingGameEvent : IOperation
    {
        public int Code { get { return 170; } }

        [JsonProperty]
        public List<GamblingGameCard> Cards { get; set; }

        public class GamblingGameCard
        {
            [JsonProperty]
            public int BalanceId { get; set; }

            [JsonProperty]
            public decimal Probability { get; set; }
        };
    }
}

/*
 * Response message with the winning card's balance id and a GamblingGameEvent holding the game
 * state.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class PlayGamblingGameResponse : IOperation
    {
        public int Code { get { return 174; } }

        [JsonProperty]
        public int WinCardBalanceId { get; set; }
        [JsonProperty]
        public GamblingGameEvent GamblingGameState { get; set; }
    }
}

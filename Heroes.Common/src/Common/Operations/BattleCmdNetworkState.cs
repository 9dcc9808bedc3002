using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// How player PlayerId takes part in the battle: disconnected, connected (with its loading
    /// progress, 1 when loaded) or played by the AI. LoadingBattle and ReplayedOrConnectedWithAi are
    /// the names the client's windows give Connected and Ai; Reconnected is sent by no code here.
    /// </summary>
    public class BattleCmdNetworkState : BattleCmdBase
    {
        public enum State
        {
            Disconnected,
            Connected,
            Ai,
            Reconnected,
            LoadingBattle = Connected,
            ReplayedOrConnectedWithAi = Ai
        }

        [JsonProperty]
        public long PlayerId { get; set; }

        [JsonProperty]
        public State PlayerState { get; set; }

        [JsonProperty]
        public decimal LoadingProgress { get; set; }

        /// <summary>
        /// The AI needs no loading, so its progress is 1.
        /// </summary>
        public static BattleCmdNetworkState CreateAiState(long playerId)
        {
            return new BattleCmdNetworkState { PlayerId = playerId, PlayerState = State.Ai, LoadingProgress = 1m };
        }

        public static BattleCmdNetworkState CreateConnectedState(long playerId, decimal progress)
        {
            return new BattleCmdNetworkState { PlayerId = playerId, PlayerState = State.Connected, LoadingProgress = progress };
        }

        public static BattleCmdNetworkState CreateDisconnectedState(long playerId)
        {
            return new BattleCmdNetworkState { PlayerId = playerId, PlayerState = State.Disconnected };
        }

        public void LoadFrom(BattleCmdNetworkState other)
        {
            PlayerId = other.PlayerId;
            PlayerState = other.PlayerState;
            LoadingProgress = other.LoadingProgress;
        }
    }
}

using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// While the armies are set up, the active player puts Unit into its cell DestCell.
    /// </summary>
    public class BattleCmdSetUnit : BattleCmdBase
    {
        [JsonProperty]
        public int DestCell { get; set; }

        [JsonProperty]
        public Unit Unit { get; set; }
    }
}

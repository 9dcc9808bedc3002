using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// The active player puts Unit, donated by a clan mate, into its empty cell DestCell.
    /// </summary>
    public class BattleCmdUseDonatedUnit : BattleCmdBase
    {
        [JsonProperty]
        public int DestCell { get; set; }

        [JsonProperty]
        public Unit Unit { get; set; }
    }
}

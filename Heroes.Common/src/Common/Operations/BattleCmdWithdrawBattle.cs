using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Player PlayerId leaves the battle. With a PaidPrice it is a paid withdrawal; without one it
    /// counts as a disconnect and the player's army is killed.
    /// </summary>
    public class BattleCmdWithdrawBattle : BattleCmdBase
    {
        [JsonProperty]
        public long PlayerId { get; set; }

        [JsonProperty]
        public ItemStorage PaidPrice { get; set; }
    }
}

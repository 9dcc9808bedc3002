using Heroes.Common.Game.Battle;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Player joins the battle with its army, hero and loot.
    /// </summary>
    public class BattlePlayerJoinedEvent : IOperation
    {
        public int Code { get { return 32; } }

        [JsonProperty]
        public BattlePlayer Player { get; set; }
    }
}

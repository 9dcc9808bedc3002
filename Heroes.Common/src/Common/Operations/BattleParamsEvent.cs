using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// What a battle is set up from: its battle type and the seed of its random numbers, so every
    /// side computes the same battle.
    /// </summary>
    public class BattleParamsEvent : IOperation
    {
        public int Code { get { return 31; } }

        [JsonProperty]
        public Heroes.Common.Game.Battle.BattleType.BattleType BattleType { get; set; }

        [JsonProperty]
        public int RandomSeed { get; set; }
    }
}

/*
 * Maps the JSON keys army and reward to an army element list and an item storage; it is one entry
 * of a map object's battle sequence.
 */
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
	public class BattleInSequence
	{
        [JsonProperty("army")]
		public System.Collections.Generic.List<ArmyElement> Army { get; set; }

        [JsonProperty("reward")]
		public ItemStorage Reward { get; set; }
	}
}

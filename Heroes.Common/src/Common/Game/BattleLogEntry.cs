/*
 * Plain JSON records for one entry of a player's battle history. They hold a snapshot of each
 * side's player id, levels, experience and army reserve, plus the battle type, replay flag, time,
 * loot taken, rating change, winner and revenge flag. The types only hold data and perform no
 * checks.
 */
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game
{
    public class BattleLogPlayer
    {
        [JsonProperty]
        public long PlayerId { get; set; }

        [JsonProperty]
        public int HeroLevel { get; set; }

        [JsonProperty]
        public int TownHallLevel { get; set; }

        [JsonProperty]
        public int Exp { get; set; }

        [JsonProperty]
        public ArmyReserve Army { get; set; }
    }

	public class BattleLogEntry
	{
		[JsonProperty]
        public long Id { get; set; }

		[JsonProperty]
		public BattleType BattleType;

        [JsonProperty]
        public bool ReplayAvailable { get; set; }

        [JsonProperty]
        public Time Time { get; set; }

        [JsonProperty]
        public BattleLogPlayer Attacker { get; set; }

        [JsonProperty]
        public BattleLogPlayer Defender { get; set; }

        [JsonProperty]
        public ItemStorage ResourcesStolen { get; set; }

        [JsonProperty]
        public int RatingAdded { get; set; }

		[JsonProperty]
		public long WinningPlayerId { get; set; }

        [JsonProperty]
        public bool IsRevenged { get; set; }
	}
}

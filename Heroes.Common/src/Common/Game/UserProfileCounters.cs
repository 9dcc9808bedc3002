/*
 * Serializable per-player counters for battles, raids, defences, donations, league level,
 * collected carts and ads. They also hold item totals for collected and grabbed resources and for
 * online bets, and hire counts per army type.
 */
using System.Collections.Generic;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;

namespace Heroes.Common.Game
{
	public class UserProfileCounters
	{
		[JsonProperty("winInOnlinePvpCount")]
		public int WinInOnlinePvpCount { get; set; }

		[JsonProperty("raidCount")]
		public int RaidCount { get; set; }

		[JsonProperty("raidWonCount")]
		public int RaidWonCount { get; set; }

		[JsonProperty("defenceCount")]
		public int DefenceCount { get; set; }

		[JsonProperty("defenceWonCount")]
		public int DefenceWonCount { get; set; }

		[JsonProperty("onlineDefenceWonCount")]
		public int OnlineDefenceWonCount { get; set; }

		[JsonProperty("onlinePvpCount")]
		public int OnlinePvpCount { get; set; }

		[JsonProperty("onlinePvpWonCount")]
		public int OnlinePvpWonCount { get; set; }

		[JsonProperty("trainingBattleCount")]
		public int TrainingBattleCount { get; set; }

		[JsonProperty("notifyDefenceCount")]
		public int NotifyDefenceCount { get; set; }

		[JsonProperty("unitsDonatedCount")]
		public int UnitsDonatedCount { get; set; }

		[JsonProperty("leagueLevel")]
		public int LeagueLevel { get; set; }

		/// <summary>
		/// The JSON key "carsCollected" differs from the property name, so renaming the key stops
		/// existing data from loading into CartsCollected.
		/// </summary>
		[JsonProperty("carsCollected")]
		public int CartsCollected { get; set; }

		[JsonProperty("collectedResources")]
		public ItemStorage CollectedResources { get; set; }
		
		[JsonProperty("grabbedResources")]
		public ItemStorage GrabbedResources { get; set; }
		
		[JsonProperty("onlineBetsWon")]
		public ItemStorage OnlineBetsWon { get; set; }

		[JsonProperty("onlineBetsLost")]
		public ItemStorage OnlineBetsLost { get; set; }

		[JsonProperty("hireArmyCounters")]
		public HireArmyCountersDict HireArmyCounters { get; set; }

		[JsonProperty("adsAvailable")]
		public int AdsAvailable { get; set; }

		[JsonProperty("adsLastUpdateTime")]
		public NetworkFramework.Time AdsLastUpdateTime { get; set; }

		/// <summary>
		/// The storages and the hire dictionary start empty rather than null, so code can use them
		/// on a freshly constructed profile.
		/// </summary>
		public UserProfileCounters()
		{
			CollectedResources = new ItemStorage();
			GrabbedResources = new ItemStorage();
			OnlineBetsWon = new ItemStorage();
			OnlineBetsLost = new ItemStorage();
			HireArmyCounters = new HireArmyCountersDict();
		}
		
		/// <summary>
		/// JsonArray makes Json.NET treat this dictionary as a JSON array of its entries instead of
		/// a JSON object.
		/// </summary>
		[JsonArray]
		public class HireArmyCountersDict : Dictionary<ArmyType, int>
		{
		}
	}
}

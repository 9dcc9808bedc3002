using System.Collections.Generic;
using Heroes.Common.Game.Hero;
using Newtonsoft.Json;

namespace Heroes.Common.Game.Battle
{
  /// <summary>
  /// Per-player battle setup sent over JSON: identity, VIP and league flags, experience multiplier,
  /// army, hero, units, loot and support-unit allowances.
  /// </summary>
  public class BattlePlayer
  {
    [JsonProperty("playerId")]
    public long PlayerId { get; set; }
    [JsonProperty("vipActivated")]
    public bool VipActivated { get; set; }
    /// <summary>
    /// The JSON key is leagueId although the property holds LeagueLevel.
    /// </summary>
    [JsonProperty("leagueId")]
    public int LeagueLevel { get; set; }
    [JsonProperty("expMultiplier")]
    public decimal ExpMultiplier { get; set; }
    [JsonProperty("armyContainer")]
    public ArmySquad OriginalArmy { get; set; }
    [JsonProperty("hero")]
    public Hero.Hero Hero { get; set; }
    [JsonProperty("availableUnits")]
    public List<Unit> AvailableUnits { get; set; }
    [JsonProperty("grabbableLoot")]
    public ItemStorage GrabbableLoot { get; set; }
    [JsonProperty("rewardLoot")]
    public ItemStorage RewardLoot { get; set; }
    /// <summary>
    /// BattleGrid treats -1 here, as returned by the battle type, as no size cap on support units.
    /// </summary>
    [JsonProperty("availableSupportUnitsSize")]
    public int AvailableSupportUnitsSize { get; set; }
    [JsonProperty("availableSupportUnits")]
    public UnitsCountDict AvailableSupportUnits { get; set; }


    public BattlePlayer()
    {
    }

    public BattlePlayer(long playerId, bool vipActivated, int leagueLevel)
    {
      PlayerId = playerId;
      VipActivated = vipActivated;
      LeagueLevel = leagueLevel;
    }

    /// <summary>
    /// JsonArray makes Json.NET write this dictionary as an array of key/value entries, not as a
    /// JSON object, so Unit keys are written as objects rather than property-name strings.
    /// </summary>
    [JsonArray]
    public class UnitsCountDict : Dictionary<Unit, int>
    {
    }
  }
}

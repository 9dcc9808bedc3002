/*
 * Takes a snapshot of one side at the end of a battle. It copies identity, VIP, league, hero and
 * experience data from the side's BattlePlayer, records whether the player was still connected,
 * and turns the side's spell and donation usage maps into lists of Unit and count pairs. Unit
 * usage is built by passing the pre-battle army, with an empty squad and an empty list, to
 * ArmyHelper.ComputeLosts and reading the returned reserve.
 */
using System.Collections.Generic;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using Heroes.Common.Game.Hero;

namespace Heroes.Common.Game.Battle
{
  public class BattleResultsPlayer
  {
    public long PlayerId;
    public ArmySquad ArmyBefore;
    public ArmySquad ArmyAfter;
    public bool VipActivated;
    public decimal ExpMultiplier;
    public Hero.Hero Hero;
    public bool OnlineAtFinish;
    public int LeagueLevel;
    public List<KeyValuePair<Unit, int>> UnitUsageStatistics;
    public List<KeyValuePair<Unit, int>> DonateUsageStatistics;
    public List<KeyValuePair<Unit, int>> SpellsUsageStatistics;

    public List<KeyValuePair<Unit, int>> EnemyUnitsKilled;
    public List<KeyValuePair<Unit, int>> EnemyDamageDealed;

    public BattleResultsPlayer(PlayerLogic player)
    {
      ArmyBefore = player.Player.OriginalArmy;
      ArmyAfter = player.GetArmyAfterBattle();
      PlayerId = player.Player.PlayerId;
      VipActivated = player.Player.VipActivated;
      ExpMultiplier = player.Player.ExpMultiplier;
      Hero = player.Player.Hero;
      // True only when the network state is exactly Connected at the moment this object is built.
      OnlineAtFinish = player.PlayerNetworkState.PlayerState == BattleCmdNetworkState.State.Connected;
      LeagueLevel = player.Player.LeagueLevel;

      UnitUsageStatistics = new List<KeyValuePair<Unit, int>>();
      SpellsUsageStatistics = new List<KeyValuePair<Unit, int>>();
      DonateUsageStatistics = new List<KeyValuePair<Unit, int>>();
      foreach (var sp in player.SpellsUsed)
        SpellsUsageStatistics.Add(new KeyValuePair<Unit, int>(new Unit(sp.Key), sp.Value));
      foreach (var sp in player.DonateUsed)
        DonateUsageStatistics.Add(new KeyValuePair<Unit, int>(new Unit(sp.Key), sp.Value));
			
      ArmyReserve r = ArmyHelper.ComputeLosts(ArmyBefore, new ArmySquad(), new List<KeyValuePair<Unit, int>>());
      // Only reserve cells holding an item with a positive count become entries; the item is cast
      // to Unit as it stands.
      for (int i = 0; i < r.CellsCount; i++)
      {
        BuildQueueElem e = r.GetCellData(i);
        if (e.Item != null && e.Count > 0)
        {
          var unit = e.Item as Unit;
          UnitUsageStatistics.Add(new KeyValuePair<Unit, int>(unit, e.Count));
        }
      }
    }
  }
}

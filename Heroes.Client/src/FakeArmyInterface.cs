/*
 * Presents an ArmyReserve through IArmy with no limits. Capacities and max slots are int.MaxValue,
 * the network id is a new default NetworkId, there is no last hired container, and hiring is never
 * instant or upgraded. GetArmyType throws NotSupportedException. UpdateArmy swaps the reserve and
 * raises OnArmyChanged.
 */
using System;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;

internal class FakeArmyInterface : IArmy
{
  private ArmyReserve _armyReserve;

  public FakeArmyInterface(ArmyReserve army)
  {
    this._armyReserve = army;
  }


  public event Action OnArmyChanged;

  int IArmy.GetArmyCapacity()
  {
    return int.MaxValue;
  }

  ArmyContainerBase IArmy.GetArmyContainer()
  {
    return this._armyReserve;
  }

  int IArmy.GetMaxSlots()
  {
    return int.MaxValue;
  }

  NetworkId IArmy.GetNetworkId()
  {
    return new NetworkId();
  }

  int IArmy.GetSlotCapacity()
  {
    return int.MaxValue;
  }

  public void UpdateArmy(ArmyContainerBase newArmy)
  {
    // The as-cast gives null for a container that is not an ArmyReserve, and GetArmyContainer then
    // returns null.
    this._armyReserve = newArmy as ArmyReserve;
    if (OnArmyChanged != null)
      OnArmyChanged();
  }

  ArmyContainerBase IArmy.GetLastHiredArmyContainer()
  {
    return null;
  }

  bool IArmy.IsHireInstant()
  {
    return false;
  }

  bool IArmy.ShouldBeUpgraded()
  {
    return false;
  }

  Heroes.Common.Game.Map.ArmyType IArmy.GetArmyType()
  {
    throw new NotSupportedException();
  }
}

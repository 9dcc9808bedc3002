/*
 * Wraps an IArmy but reports a given ArmySquad as its army container; every other member forwards
 * to the wrapped army. The battle row uses it when the sequence has a stored army, so that checks
 * see the raid army's limits with the stored units. UpdateArmy replaces only the squad and raises
 * OnArmyChanged.
 */
using System;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;

internal class ReplacedArmyInterface : IArmy
{
  private IArmy _army;
  private ArmySquad _squad;

  public ReplacedArmyInterface(IArmy army, ArmySquad squad)
  {
    this._army = army;
    this._squad = squad;
  }

  public event Action OnArmyChanged;

  int IArmy.GetArmyCapacity()
  {
    return _army.GetArmyCapacity();
  }

  ArmyContainerBase IArmy.GetArmyContainer()
  {
    return this._squad;
  }

  int IArmy.GetMaxSlots()
  {
    return this._army.GetMaxSlots();
  }

  NetworkId IArmy.GetNetworkId()
  {
    return _army.GetNetworkId();
  }

  int IArmy.GetSlotCapacity()
  {
    return _army.GetSlotCapacity();
  }


  ArmyContainerBase IArmy.GetLastHiredArmyContainer()
  {
    return _army.GetLastHiredArmyContainer();
  }

  public bool IsHireInstant()
  {
    return _army.IsHireInstant();
  }

  public bool ShouldBeUpgraded()
  {
    return _army.ShouldBeUpgraded();
  }


  public ArmyType GetArmyType()
  {
    return _army.GetArmyType();
  }

  public void UpdateArmy(ArmyContainerBase newArmy)
  {
    // The as-cast gives null for a container that is not an ArmySquad, yet the event still fires;
    // the wrapped army is left unchanged.
    this._squad = newArmy as ArmySquad;
    if (OnArmyChanged != null)
      OnArmyChanged();
  }
}

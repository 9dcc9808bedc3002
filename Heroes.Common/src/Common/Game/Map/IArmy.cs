using System;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game.Map
{
	/// <summary>
	/// A map component that holds an army: its cells, the army last hired into it and its limits.
	/// </summary>
	public interface IArmy
	{
		ArmyContainerBase GetArmyContainer();
		ArmyContainerBase GetLastHiredArmyContainer();
		int GetSlotCapacity();
		int GetArmyCapacity();
		NetworkId GetNetworkId();
		int GetMaxSlots();
		bool IsHireInstant();
		bool ShouldBeUpgraded();
		ArmyType GetArmyType();
		void UpdateArmy(ArmyContainerBase newArmy);
		/// <summary>
		/// Raised after the army's cells change.
		/// </summary>
		event Action OnArmyChanged;
	}
}

/*
 * Holds an ArmyReserve for a network object and exposes it through IArmy with int.MaxValue as its
 * slot, army and slot-count limits. Both the ArmyContainer setter and UpdateArmy replace the
 * stored reserve and then raise OnArmyChanged, so listeners see the new container.
 */
using System;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Component = Heroes.Common.NetworkFramework.Component;
using Time = Heroes.Common.NetworkFramework.Time;

namespace Heroes.Common.Game.Map 
{
	public class ArmyReserveComponent : Component, IArmy
	{
		[JsonProperty("army")] private ArmyReserve _army;

		[JsonIgnore]
		public ArmyReserve ArmyContainer
		{
			get
			{
				return _army;
			}
			set
			{
				_army = value;
				if (OnArmyChanged != null)
					OnArmyChanged.Invoke();
			}
		}

		public override void Activate()
		{
			base.Activate();
		}

		public override void Think( Time time )
		{
			base.Think( time );
		}

		ArmyContainerBase IArmy.GetArmyContainer()
		{
			return _army;
		}

		int IArmy.GetSlotCapacity()
		{
			return int.MaxValue;
		}

		int IArmy.GetArmyCapacity()
		{
			return int.MaxValue;
		}

		public event Action OnArmyChanged;

		NetworkId IArmy.GetNetworkId()
		{
			return NetObject.NetId;
		}

		int IArmy.GetMaxSlots()
		{
			return Int32.MaxValue;
		}

		ArmyContainerBase IArmy.GetLastHiredArmyContainer()
		{
			// This component keeps no last-hired layout, so callers get null here.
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

		ArmyType IArmy.GetArmyType()
		{
			// Asking this component for its army type throws NotSupportedException, unlike the
			// other army components in this folder.
			throw new NotSupportedException();
		}

		public void UpdateArmy( ArmyContainerBase newArmy )
		{
			// The as cast turns any container that is not an ArmyReserve into null, and that null
			// is stored and reported as a change.
			_army = newArmy as ArmyReserve;

			if( OnArmyChanged != null )
				OnArmyChanged();
		}
	}
}

/*
 * Holds an army of type Online and its last hired layout, exposes them through IArmy, and raises
 * OnArmyChanged whenever the squad is replaced through ArmyContainer or UpdateArmy. Capacity is
 * read on each call from the hero's skill level in the map's user profile, so it follows skill
 * changes.
 */
using System;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Component = Heroes.Common.NetworkFramework.Component;
using Time = Heroes.Common.NetworkFramework.Time;

namespace Heroes.Common.Game.Map
{
	public class OnlineArmyComponent : Component, IArmy
	{
		[JsonProperty("army")] private ArmySquad _army = new ArmySquad();
		[JsonProperty("lastHiredArmy")] private ArmySquad _lastHiredArmy = new ArmySquad();
		private Hero.Hero _hero;

		public event Action OnArmyChanged;

		[JsonIgnore]
		public ArmySquad ArmyContainer
		{
			get
			{
				return _army;
			}
			set
			{
				_army = value;
				if( OnArmyChanged != null )
					OnArmyChanged();
			}
		}

		public Hero.Hero Hero
		{
			get
			{
				// Read from the map's user profile on each access, so the map must have a profile.
				return ( NetObject.Manager.UserData as Map ).UserProfile.Hero;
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

		ArmyContainerBase IArmy.GetLastHiredArmyContainer()
		{
			return _lastHiredArmy;
		}

		int IArmy.GetSlotCapacity()
		{
			return 1;
		}

		int IArmy.GetArmyCapacity()
		{
			// The skill level is the capacity itself; for example, a "hero_army_size" level of 5
			// gives a capacity of 5.
			return ( NetObject.Manager.UserData as Map ).UserProfile.Hero.GetSkillLevel("hero_army_size");
		}

		NetworkId IArmy.GetNetworkId()
		{
			return NetObject.NetId;
		}

		int IArmy.GetMaxSlots()
		{
			return Int32.MaxValue;
		}

		bool IArmy.IsHireInstant()
		{
			return false;
		}

		bool IArmy.ShouldBeUpgraded()
		{
			return true;
		}

		ArmyType IArmy.GetArmyType()
		{
			return ArmyType.Online;
		}

		public void UpdateArmy( ArmyContainerBase newArmy )
		{
			// The as cast turns any container that is not an ArmySquad into null, and that null is
			// stored and reported as a change.
			_army = newArmy as ArmySquad;

			if( OnArmyChanged != null )
				OnArmyChanged();
		}
	}
}

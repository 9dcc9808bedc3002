/*
 * Holds the raid army and its last hired layout; BattleSequenceComponent takes the squad from here
 * when a sequence starts and may put it back on exit. The squads are exposed through IArmy,
 * capacity comes from the hero's skill level, and OnArmyChanged is raised whenever the squad is
 * replaced.
 */
using System;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Component = Heroes.Common.NetworkFramework.Component;
using Time = Heroes.Common.NetworkFramework.Time;

namespace Heroes.Common.Game.Map
{
	public class RaidArmyComponent : Component, IArmy
	{
		[JsonProperty("army")] private ArmySquad _army = new ArmySquad();
		[JsonProperty("lastHiredArmy")] private ArmySquad _lastHiredArmy = new ArmySquad();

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
				// Listeners are notified on every assignment, including the empty squad set when a
				// battle sequence starts.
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
			// The skill level is the capacity itself, so raising "hero_army_size" by one adds one
			// to the capacity.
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
			return ArmyType.Raid;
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

/*
 * Holds a fort's garrison and its last hired layout, and exposes them through IArmy with a
 * capacity taken from the object's level balance. On activation and on every level change, it
 * writes one wall unit, named from the level's wall unlock, into cells 0 to 4 of both squads and
 * then clears peasants. AddPeasants first puts peasants back into empty cells that held units in
 * the last hired layout, then fills further empty cells in shuffled order, stopping in both passes
 * once the army reaches capacity. Hiring through this army is reported as instant, and upgrades
 * apply.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Newtonsoft.Json;
using Component = Heroes.Common.NetworkFramework.Component;
using Time = Heroes.Common.NetworkFramework.Time;

namespace Heroes.Common.Game.Map
{
	public class FortArmyComponent : Component, IArmy, ILevelChanged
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
				_army = value;
				if( OnArmyChanged != null )
					OnArmyChanged();
			}
		}

		public override void Activate()
		{
			// A null squad is replaced before the fortifications are written into it.
			if( _army == null )
				_army = new ArmySquad();

			RegenerateFortifications();
			RemovePeasants();

			base.Activate();
		}

		public override void Think( Time time )
		{
			base.Think( time );
		}

		public void RegenerateFortifications()
		{
			int wallLevel = NetObject.GetComponent<TypeLevelComponent>().BalanceData.WallLevelUnlock;

			// A wall unlock level of 0 or less leaves the cells unchanged.
			if( wallLevel > 0 )
			{
				// The unit name is WallName, an underscore and the level; level 3, for example,
				// gives the suffix "_3".
				string wallName = Balance.Balance.UnitsBalance.WallName + "_" + wallLevel;

				for( int cellId = 0; cellId < 5; cellId ++ )
				{
					_army.SetCellData( cellId, new BuildQueueElem { Item = new Unit( wallName ), Count = 1 } );
					_lastHiredArmy.SetCellData( cellId, new BuildQueueElem { Item = new Unit( wallName ), Count = 1 } );
				}
			}
		}

		public void AddPeasants()
		{
			Map map = ( NetObject.Manager.UserData as Map );
			PrivateProfile.UnitUpgrade peasantUpgrade =
				map.UserProfile.GetAvailableUnitsUpgrades()[ Balance.Balance.UnitsBalance.PeasantName ];

			ArmyHelper.ArmyParams armyParams = new ArmyHelper.ArmyParams
				{
					Army = this,
					Squad = _army
				};

			{
				// Pass one restores peasants in cells where the last hired army had units; the
				// size is rechecked on each step, so the loop stops once capacity is reached.
				for( int id = 0; id < _lastHiredArmy.CellsCount && ArmyHelper.GetArmySize( _army ) < ((IArmy)this).GetArmyCapacity(); id ++ )
				{
					if( _army.GetCellData( id ).Count == 0 && _lastHiredArmy.GetCellData( id ).Count > 0 )
						ArmyHelper.TrySetToArmy( armyParams, setter =>
						{
							 setter( Balance.Balance.ArmySlotsBalance.GetData( id ), peasantUpgrade.UnitBalanceData );
						} );
				}
			}

			// A copy is shuffled so the balance list keeps its own order.
			List<ArmySlotsBalance.Data> shuffledData =
				new List<ArmySlotsBalance.Data>( Balance.Balance.ArmySlotsBalance.Cells );

			shuffledData.Shuffle();

			// Pass two indexes shuffledData up to the last hired squad's cell count, so the
			// balance must list at least that many cells.
			for( int id = 0; id < _lastHiredArmy.CellsCount && ArmyHelper.GetArmySize( _army ) < ((IArmy)this).GetArmyCapacity(); id ++ )
			{
				ArmySlotsBalance.Data cell = shuffledData[ id ];

				if( _army.GetCellData( cell.Id ).Count == 0 )
					ArmyHelper.TrySetToArmy( armyParams, setter =>
					{
						setter( cell, peasantUpgrade.UnitBalanceData );
					} );
			}
		}

		public void RemovePeasants()
		{
			ArmyHelper.ClearPeasants( _army );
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
			// Capacity is read from the current level's balance, so it changes when the level
			// changes.
			return NetObject.GetComponent<TypeLevelComponent>().BalanceData.ArmyCapacity;
		}

		NetworkId IArmy.GetNetworkId()
		{
			return NetObject.NetId;
		}

		int IArmy.GetMaxSlots()
		{
			return Int32.MaxValue;
		}

		void ILevelChanged.OnLevelChanged( int prev, int newone )
		{
			RegenerateFortifications();
			RemovePeasants();
		}

		bool IArmy.IsHireInstant()
		{
			return true;
		}

		bool IArmy.ShouldBeUpgraded()
		{
			return true;
		}

		ArmyType IArmy.GetArmyType()
		{
			return ArmyType.Fort;
		}

		public void UpdateArmy( ArmyContainerBase newArmy )
		{
			_army = newArmy as ArmySquad;

			if( OnArmyChanged != null )
				OnArmyChanged();
		}
	}
}

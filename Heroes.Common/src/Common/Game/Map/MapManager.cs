/*
 * Owns the castle and territory maps plus one index spanning both maps' network managers. After
 * JSON deserialization, or after InitNew loads the default maps from balance, OnDeserialized
 * assigns manager ids and rebuilds the index. Initialize then initializes both maps at the given
 * time and syncs boost components for every indexed TypeLevelComponent. It also picks out the home
 * town, clan castle, arena and fort objects. Setting UserProfile pushes it down to both maps, and
 * Update advances both maps at the same time.
 */
using System.Collections.Generic;
using System.Linq;

using log4net;

using Heroes.Common.Balance;
using Heroes.Common.Balance.Skills;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using System.Runtime.Serialization;

namespace Heroes.Common.Game.Map
{
    public class MapManager
    {
		#region Private Fields
	    MapMode _mapMode;
		
		[JsonProperty ("castleMap")]
		Map _castleMap = new Map ();

		[JsonProperty ("territoryMap")]
		Map _territoryMap = new Map ();

		[JsonIgnore]
		public NetworkObject HomeTown { get; set; }

		[JsonIgnore]
		public NetworkObject ClanCastle { get; set; }

		[JsonIgnore]
		public NetworkObject Arena { get; set; }

		[JsonIgnore]
		public NetworkObject Fort { get; set; }

		PrivateProfile _privateProfile;
		#endregion

		#region Public Properties
		[JsonIgnore]
		public PrivateProfile UserProfile
		{
			get { return _privateProfile; }
			set
			{
				_privateProfile = value;

				// Both maps get the profile so their components can reach it through
				// Manager.UserData.
				_castleMap.UserProfile = value;
				_territoryMap.UserProfile = value;
			}
		}

		NetworkObjectsManagerIndex _netManagerIndex;
		public NetworkObjectsManagerIndex NetManagerIndex
		{
			get { return _netManagerIndex; }
		}

		public Map CastleMap
		{
			get { return _castleMap; }
		}

		public Map TerritoryMap
		{
			get { return _territoryMap; }
		}

		public MapMode Mode
		{
			get { return _mapMode; }
		}
		#endregion

		#region Public Methods
		public void InitNew ()
		{
			// The loaded maps replace the constructed ones. OnDeserialized is then called directly
			// so ids and the index that Initialize relies on are built for them.
			_castleMap = Balance.Balance.Instance.LoadAsync<Map>(Balance.Balance.CommonBalance.DefaultCastleMap, true);
			_territoryMap = Balance.Balance.Instance.LoadAsync<Map>(Balance.Balance.CommonBalance.DefaultTerritoryMap, true);
			OnDeserialized (default(StreamingContext));
		}

		public void Initialize (NetworkFramework.Time time, MapMode mapMode)
		{
			_mapMode = mapMode;

			_castleMap.Initialize (time);
			_territoryMap.Initialize (time);

			// ToList takes a snapshot first, because UpdateBoostComponentExistance may add or
			// remove BoostComponents while the loop runs.
			foreach (TypeLevelComponent typeLevel in _netManagerIndex.FindComponents<TypeLevelComponent>().ToList())
			{
				typeLevel.UpdateBoostComponentExistance ();
			}

			foreach (NetworkObject netObject in _netManagerIndex.NetObjects)
			{
				TypeLevelComponent typeLevel = netObject.GetComponent<TypeLevelComponent>();
				// The first object whose balance type matches wins. If none matches, HomeTown
				// keeps whatever value it had before this call; the same holds for the other three
				// lookups.
				if (typeLevel != null && typeLevel.BalanceData != null && typeLevel.BalanceData.Type == "town_hall")
				{
					HomeTown = netObject;
					break;
				}
			}

			foreach (NetworkObject netObject in _netManagerIndex.NetObjects)
			{
				TypeLevelComponent typeLevel = netObject.GetComponent<TypeLevelComponent>();
				if (typeLevel != null && typeLevel.BalanceData != null && typeLevel.BalanceData.Type == "order_castle")
				{
					ClanCastle = netObject;
					break;
				}
			}

			foreach (NetworkObject netObject in _netManagerIndex.NetObjects)
			{
				TypeLevelComponent typeLevel = netObject.GetComponent<TypeLevelComponent>();
				if (typeLevel != null && typeLevel.BalanceData != null && typeLevel.BalanceData.Type == "arena")
				{
					Arena = netObject;
					break;
				}
			}

			foreach (NetworkObject netObject in _netManagerIndex.NetObjects)
			{
				// The fort is found by the presence of a FortArmyComponent rather than by balance
				// type.
				if (netObject.GetComponent<FortArmyComponent>() != null)
				{
					Fort = netObject;
					break;
				}
			}
		}

		public void Update (NetworkFramework.Time time)
		{
			_castleMap.Update (time);
			_territoryMap.Update (time);
		}

		#region Events
		WeakEvent<ContractBase> _onContractActivated;
		public event WeakEvent<ContractBase>.EventDelegate OnContractActivated
		{
			add
			{
				if (_onContractActivated == null)
				{
					_onContractActivated = new WeakEvent<ContractBase>();
				}
				_onContractActivated.Add(value);
			}
			remove
			{
				_onContractActivated.Remove(value);
			}
		}

		public void SpawnOnContractActivated(ContractBase contract)
		{
			// Raising is skipped when no handler was ever added.
			if (_onContractActivated != null)
			{
				_onContractActivated.Raise(contract);
			}
		}
        #endregion

        #region Save & Load
        public void BeforeSave()
        {
        }

        public void AfterLoad()
        {
        }

		[OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			// Distinct ids 1 and 2 tell the two managers apart. The index is rebuilt from scratch
			// because the maps may just have been replaced.
			_castleMap.NetManager.InitId(1);
			_territoryMap.NetManager.InitId(2);

			_netManagerIndex = new NetworkObjectsManagerIndex();
			_netManagerIndex.AddToIndex(_castleMap.NetManager);
			_netManagerIndex.AddToIndex(_territoryMap.NetManager);
		}
        #endregion
        #endregion
    }
}

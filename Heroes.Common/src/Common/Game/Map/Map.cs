/*
 * Wraps one NetworkObjectsManager, its only serialized state, together with a player profile that
 * is set from outside and left out of JSON. Initialize must run before Update: it points the
 * manager's UserData back at this map, which components read as Manager.UserData.
 */
using Heroes.Common.Balance;
using Heroes.Common.Balance.Skills;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game.Map
{
	public class Map : IBalanceDataContainer
	{
		#region Private Fields
		[JsonProperty("netManager")]
		NetworkObjectsManager _netManager = new NetworkObjectsManager ();
		MapManager _mapManager;
		#endregion

		#region Public Properties
		[JsonIgnore]
		public PrivateProfile UserProfile { get; set; }

		#endregion

		#region Public Methods

		public NetworkObjectsManager NetManager
		{
			get 
			{
				return _netManager;
			}
		}

		public Map ()
		{
		}

		public void Initialize (NetworkFramework.Time time)
		{
			_netManager.UserData = this;
			_netManager.Initialize ( time );
		}

		public void Update (NetworkFramework.Time time)
		{
			_netManager.Update ( time );
		}

		#region IBalanceDataContainer implementation
		public void BeforeSave ()
		{
		}

		public void AfterLoad (BalanceDataIndex dataIndex)
		{
		}

		public void BuildSelfIndex ()
		{
		}
		#endregion
		#endregion
	}
}

/*
 * Adds a map object's balance Capacity to the player's profile capacity while the object is the
 * player's, or has no OwnerComponent, and its level is above zero. Activate adds it once, a level
 * change swaps the previous level's capacity for the new one's, and a change of owner adds the
 * current level's capacity.
 */
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game.Map
{
    public class StorageComponent : Component, ILevelChanged, IOwnerChanged
    {
		#region NetworkFramework.Component overrides
		public override void Activate()
		{
			OwnerComponent owner = NetObject.GetComponent<OwnerComponent>();
			// An object without an OwnerComponent counts as the player's.
			if( owner == null || owner.IsMine )
			{
	            Map map = NetObject.Manager.UserData as Map;
	            // Nothing is added while no profile is attached to the map.
	            if( map.UserProfile != null )
	            {
		            TypeLevelComponent type = NetObject.GetComponent<TypeLevelComponent>();
	                MapObjectData data = type.BalanceData;

		            if( data != null && type.BalanceData.Level > 0 )
					{
	                    map.UserProfile.Capacity.Add(data.Capacity);
	                }
	            }
			}
            base.Activate();
        }

        public override void Think(Time time)
        {
            base.Think(time);
        }
		#endregion

        #region ILevelChanged implementation
        void ILevelChanged.OnLevelChanged(int prev, int newone)
        {
			OwnerComponent owner = NetObject.GetComponent<OwnerComponent>();
			if( owner == null || owner.IsMine )
			{
	            Map map = NetObject.Manager.UserData as Map;
	            TypeLevelComponent type = NetObject.GetComponent<TypeLevelComponent>();

				// The previous level's entry is looked up by type and level. Going from level 1 to
				// 2 subtracts level 1's capacity and adds level 2's; missing entries and level 0
				// contribute nothing.
				MapObjectData data = Balance.Balance.MapObjectsCommonBalance.GetData (type.BalanceData.Type, prev);
				if( data != null )
				{
					if( data.Level > 0 )
					{
                   	 	map.UserProfile.Capacity.Subtract(data.Capacity);
                	}
				}

				data = Balance.Balance.MapObjectsCommonBalance.GetData (type.BalanceData.Type, newone);
				if( data != null )
				{
					if( data.Level > 0 )
					{
						map.UserProfile.Capacity.Add(data.Capacity);
					}
				}
			}
        }
        #endregion
        #region IOwnerChanged implementation
        void IOwnerChanged.OnOwnerChanged ()
        {
			OwnerComponent owner = NetObject.GetComponent<OwnerComponent>();
			// Take sets the owned flag before notifying, so on capture IsMine is already true here
			// and the capacity is added.
			if( owner == null || owner.IsMine )
			{
	            Map map = NetObject.Manager.UserData as Map;
		        TypeLevelComponent type = NetObject.GetComponent<TypeLevelComponent>();

		        if( type.BalanceData != null && type.BalanceData.Level > 0 )
				{
					MapObjectData data = type.BalanceData;
					if( data != null )
	                {
	                    map.UserProfile.Capacity.Add (data.Capacity);
	                }
	            }
			}
        }
        #endregion
    }
}

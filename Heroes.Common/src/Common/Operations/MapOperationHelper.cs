/*
 * Resolves a network id to a map object in the private profile's index. It rejects the object when
 * it is missing or, if it has an OwnerComponent, when the object or its zone's owner is not the
 * player's.
 */
using System;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Operations
{
    public static class MapOperationHelper
    {
        public static NetworkObject GetMineObject(IGameContext context, NetworkId id)
        {
            var obj = context.GetPrivateProfile().MapManager.NetManagerIndex.FindObject(id);
            if(obj == null)
                throw new Exception("can't find net object");

            var owner = obj.GetComponent<OwnerComponent>();
            // Objects without an OwnerComponent pass unchecked.
            if (owner != null)
            {
                if (!owner.IsMine)
                    throw new Exception("object don't belongs to player");
                if(owner.Zone != null && !owner.Zone.Owner.IsMine)
                    throw new Exception("the map object zone is not belongs to player");
            }
            return obj;
        }
    }
}

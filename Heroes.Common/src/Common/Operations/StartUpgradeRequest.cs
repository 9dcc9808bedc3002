/*
 * Starts a building upgrade as a contract through the hooks of StartContractRequestBase.
 * CheckBaseConditions rejects objects that are already upgrading, lack a type and level, are at
 * the maximum level, or need a higher town hall. CreateContract attaches a fresh
 * UpgradeBuildingComponent as the contract, and GetActiveContracts lists every upgrade component
 * on the map.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game.Map;
using Heroes.Common.Game;
using Heroes.Common.Balance;

namespace Heroes.Common.Operations
{
    public class StartUpgradeRequest : StartContractRequestBase
    {
        public override int Code { get { return 12; } }

        public override void CheckBaseConditions(IGameContext context, NetworkObject obj)
        {
            if(obj.GetComponent<UpgradeBuildingComponent>() != null)
            {
                throw new Exception("upgrade already started");
            }
            TypeLevelComponent comp = obj.GetComponent<TypeLevelComponent>();
            if(comp == null)
            {
                throw new Exception("type level component is missing");
            }
            MapObjectData curData = comp.BalanceData;
            // Example: a level 3 building whose type tops out at 5 passes, and the level 4 data is
            // read next. If that data requires town hall 4 while the town hall is at 3,
            // NeedTownhallUpgradeException is thrown with RequiredLevel 4.
            if(curData.Level >= Balance.Balance.MapObjectsCommonBalance.GetMaxLevel(curData.Type).Level)
            {
                throw new Exception("maximum level reached");
            }
            MapObjectData data = Balance.Balance.MapObjectsCommonBalance.GetData(curData.Type, curData.Level + 1);
            if (data.RequiredTownhallLevel > context.GetPrivateProfile().MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level)
            {
                throw new NeedTownhallUpgradeException() { RequiredLevel = data.RequiredTownhallLevel};
            }
        }

        public override ContractBase CreateContract(IGameContext context, NetworkObject obj)
        {
            UpgradeBuildingComponent comp = obj.AddComponent<UpgradeBuildingComponent>();
            comp.Reset();
            return comp;
        }

        public override List<ContractBase> GetActiveContracts(IGameContext context, NetworkObject obj)
        {
            List<ContractBase> list = new List<ContractBase>();
            // The obj argument is not used here; upgrades on all objects in the index count.
            foreach (UpgradeBuildingComponent comp in context.GetPrivateProfile().MapManager.NetManagerIndex.FindComponents<UpgradeBuildingComponent>())
            {
                list.Add(comp);
            }
            return list;
        }
    }
}

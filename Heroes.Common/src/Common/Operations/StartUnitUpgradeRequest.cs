/*
 * Starts an upgrade of one unit type to its next level as a contract on a player-owned map object,
 * using the StartContractRequestBase flow. The start is rejected when an upgrade of that type is
 * already running or the object does not unlock the type. It is also rejected when the next level
 * is above the allowed maximum or the upgrade is bound to another object id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Balance;

namespace Heroes.Common.Operations
{
    public class NeedTownhallUpgradeException : TempErrorException
    {
        [JsonProperty]
        public int RequiredLevel { get; set; }
    }

    public class StartUnitUpgradeRequest : StartContractRequestBase
    {
        [JsonProperty]
        public string UnitType { get; set; }

        public override int Code { get { return (int)OperationCode.StartUnitUpgradeRequest; } }

        // When new contract started this method used to check if user tries to start contract that already in progress
        // New contract can be started in two cases:
        // 1) There is no that unit in progress at all
        // 2) There is that unit in progress, but contract was created on another map object
        public ContractBase FindAlreadyStarted(IGameContext context, NetworkObject obj)
        {
            // Active contracts come from the whole map index, not just obj, so a running upgrade
            // of the same UnitType anywhere on the map is returned.
            var activeContracts = GetActiveContracts(context, obj);
            foreach (var activeContract in activeContracts)
            {
                var unitUpgrade = activeContract as UpgradeUnitComponent;
                if (unitUpgrade != null && unitUpgrade.TargetUnitLevel.BalanceData.Type == UnitType)
                    return unitUpgrade;
            }
            return null;
        }

        public override void CheckBaseConditions(IGameContext context, NetworkObject obj)
        {
            if (FindAlreadyStarted(context, obj) != null)
                throw new Exception("unit upgrade already in progress");

            var tlc = obj.GetComponent<TypeLevelComponent>();
            if (tlc == null)
                throw new Exception("type level component is missing");
            // The object's unlock list holds unit ids, and one of them must resolve to a unit of
            // UnitType.
            var unitType = tlc.BalanceData.UnitsUnlock.Find((x) => Balance.Balance.UnitsBalance.GetData(x).Type == UnitType);
            if(unitType == null)
                throw new Exception("unit type is not exist in that map object");

            // Check for nextLevel available
            var curLevel = context.GetPrivateProfile().GetUnitUpgradeLevel(UnitType);
            // Example: at current level 2 the next data is level 3, which is refused when the
            // available upgrade's MaxLevel is 2.
            var nextData = Balance.Balance.UnitsBalance.GetData(UnitType, curLevel + 1);
            PrivateProfile.UnitUpgrade unitUpgrade;
            if(!context.GetPrivateProfile().GetAvailableUnitsUpgrades().TryGetValue(UnitType, out unitUpgrade))
                throw new Exception("can't find upgrade");
            if(nextData.Level > unitUpgrade.MaxLevel)
                throw new Exception("unit upgrade is not available");

            // The upgrade entry names the map object it must be started on, and that id must equal
            // this request's Id.
            if(!unitUpgrade.UpgNetId.Equals(Id))
            {
                throw new Exception("unit upgrade net id mismatch");
            }
        }

        public override ContractBase CreateContract(IGameContext context, NetworkObject obj)
        {
            var curLevel = context.GetPrivateProfile().GetUnitUpgradeLevel(UnitType);
            // The component is added to obj and set up for the next level; removing it on failure
            // is left to the base class.
            var cont = obj.AddComponent<UpgradeUnitComponent>();
            cont.Init(new Unit(UnitType, curLevel + 1));
            cont.Reset();
            return cont;
        }

        public override List<ContractBase> GetActiveContracts(IGameContext context, NetworkObject obj)
        {
            // Every UpgradeUnitComponent in the map index counts, so unit upgrades on different
            // objects share the same slot check.
            var activeUpgradeUnitComponents = context.GetPrivateProfile().MapManager.NetManagerIndex.FindComponents<UpgradeUnitComponent>();
            var activeContracts = new List<ContractBase>();
            foreach (var activeUpgradeUnitComponent in activeUpgradeUnitComponents)
                activeContracts.Add(activeUpgradeUnitComponent);
            return activeContracts;
        }
    }
}

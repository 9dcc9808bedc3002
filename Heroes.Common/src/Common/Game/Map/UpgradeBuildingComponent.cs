/*
 * Implements a contract that upgrades a building to the next level of its type. Its length, price
 * and statistics item all come from the balance entry one level above the current one. On finish
 * it levels the building up through TypeLevelComponent and removes itself. While a profile is
 * attached, a change in the hero's construction skill reactivates the contract.
 */
using log4net;

using Heroes.Common.Balance;
using Heroes.Common.Balance.Skills;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game.Map
{
    public class UpgradeBuildingComponent : ContractBase
    {
        public override decimal GetVipAcceleration()
        {
            return Balance.Balance.CommonBalance.VipUpgradeSpeedPercent;
        }

        public override Time GetLength()
        {
            Map map = Manager.UserData as Map;
            MapObjectData buildingData = NetObject.GetComponent<TypeLevelComponent>().BalanceData;
            MapObjectData buildingUpgradeData = Balance.Balance.MapObjectsCommonBalance.GetData(buildingData.Type, buildingData.Level + 1);
            // GetValueOrDefault turns a missing upgrade time into a default Time.
            return buildingUpgradeData.UpgradeTime.GetValueOrDefault();
        }

        public override ItemStorage GetOriginalPrice()
        {
            MapObjectData buildingData = NetObject.GetComponent<TypeLevelComponent>().BalanceData;
            MapObjectData buildingUpgradeData = Balance.Balance.MapObjectsCommonBalance.GetData(buildingData.Type, buildingData.Level + 1);
            return buildingUpgradeData.UpgradePrice;
        }

        protected override void OnFinish()
        {
            // The level-up runs while the component is still attached, before it removes itself.
            NetObject.GetComponent<TypeLevelComponent>().DoLevelUp();

            NetObject.RemoveComponent(this);
        }

        #region NetworkFramework.Component overrides
        public override void Activate()
        {
            Map map = Manager.UserData as Map;
            if (map.UserProfile != null)
            {
                // Uses the after-change event so Reactivate sees the new construction level; the
                // NetObject check skips contracts that have already been detached.
                map.UserProfile.Hero.AfterSkillLevelChangedEvent += delegate (Skill skill)
                {
                    if (NetObject != null && skill.GetEdid() == "construction")
                    {
                        Reactivate();
                    }
                };
            }
            base.Activate();
        }
        #endregion

        public override void AddStatisticsData(StatisticsBuilder builder)
        {
            base.AddStatisticsData(builder);

            MapObjectData buildingData = NetObject.GetComponent<TypeLevelComponent>().BalanceData;
            MapObjectData buildingUpgradeData = Balance.Balance.MapObjectsCommonBalance.GetData(buildingData.Type, buildingData.Level + 1);
            // Statistics record the id of the level being upgraded to under the key itm.
            builder.Append("itm", buildingUpgradeData.GetId());
        }
    }
}

/*
 * Implements a contract that raises the player's upgrade level for one unit type to the level of
 * TargetUnitLevel, which is serialized. Its length and price come from that target's balance data.
 * On finish it stores the new level in the profile, then replaces lower-level units of that type
 * in matching armies and pending hire squads across the indexed objects. It then calls
 * DecrementDepth(0) on the enemy raid manager, removes itself and raises subscribers. Activate
 * first realigns the target to one level above the profile's current level for that type.
 */
using System.Runtime.Serialization;

using log4net;

using Heroes.Common.Balance;
using Heroes.Common.Balance.Skills;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game.Map
{
    public class UpgradeUnitComponent : ContractBase
    {
		#region Private Fields
        [JsonProperty("targetUnitLevel")]
        public Unit TargetUnitLevel { get; private set; }
        #endregion

        #region Events
        WeakEvent<UpgradeUnitComponent> _onUpgradeFinishedEvent;
        public event WeakEvent<UpgradeUnitComponent>.EventDelegate OnUpgradeFinishedEvent
        {
            add
            {
                if (_onUpgradeFinishedEvent == null)
                {
                    _onUpgradeFinishedEvent = new WeakEvent<UpgradeUnitComponent>();
                }
                _onUpgradeFinishedEvent.Add(value);
            }
            remove
            {
                _onUpgradeFinishedEvent.Remove(value);
            }
        }
        #endregion

        #region Public Methods
        public override decimal GetVipAcceleration()
        {
            return Balance.Balance.CommonBalance.VipUpgradeSpeedPercent;
        }

        public override Time GetLength()
        {
            return TargetUnitLevel.BalanceData.UpgradeTime;
        }

        public override ItemStorage GetOriginalPrice()
        {
            return TargetUnitLevel.BalanceData.UpgradePrice;
        }
        #endregion

        protected override void OnFinish()
        {
            Map map = Manager.UserData as Map;

            // The profile's level is set before the armies are rewritten.
            map.UserProfile.SetUnitUpgradeLevel(TargetUnitLevel.BalanceData.Type, TargetUnitLevel.BalanceData.Level);

            UpgradeUnits(map.UserProfile);

            map.UserProfile.EnemyRaidManager.DecrementDepth(0);

            // The component detaches before subscribers are raised.
            NetObject.RemoveComponent(this);

            if (_onUpgradeFinishedEvent != null)
            {
                _onUpgradeFinishedEvent.Raise(this);
            }
        }

        public void Init(Unit targetUnitLevel)
        {
            TargetUnitLevel = targetUnitLevel;
        }

        #region NetworkFramework.Component overrides
        public override void Initialize (NetworkObject obj)
        {
            base.Initialize (obj);
        }

        public override void Activate()
        {
            Map map = Manager.UserData as Map;
            if (map.UserProfile != null)
            {
                int currentUpgradeData = map.UserProfile.GetUnitUpgradeLevel(TargetUnitLevel.BalanceData.Type);
                // A saved target that is not exactly one above the profile's level is rebuilt at
                // that level. With a profile level of 2 and a saved target of 5, the target
                // becomes level 3.
                if (TargetUnitLevel.BalanceData.Level != currentUpgradeData + 1)
                {
                    TargetUnitLevel = new Unit(TargetUnitLevel.BalanceData.Type, currentUpgradeData + 1);
                }

                // As with building upgrades, a change in the construction skill reactivates the
                // contract; detached components are skipped.
                map.UserProfile.Hero.AfterSkillLevelChangedEvent += delegate(Skill skill)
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

		private void UpgradeUnits(PrivateProfile privateProfile)
        {
            foreach (NetworkFramework.NetworkObject mapObject in privateProfile.MapManager.NetManagerIndex.NetObjects)
            {
				IArmy armyComponent = mapObject.GetComponent<IArmy>();
				// Armies are rewritten only when ShouldBeUpgraded returns true; the last-hired
				// container is updated too when it exists.
				if (armyComponent != null && armyComponent.ShouldBeUpgraded())
				{
					UpgradeUnits (armyComponent.GetArmyContainer());
					if (armyComponent.GetLastHiredArmyContainer() != null)
					{
						UpgradeUnits (armyComponent.GetLastHiredArmyContainer());
					}
				}

				HireArmyComponent hireComponent = mapObject.GetComponent<HireArmyComponent>();
				// Pending hire squads are always rewritten, so units hired later arrive at the
				// upgraded level.
				if (hireComponent != null)
				{
					UpgradeUnits (hireComponent.ArmyToHire);
				}
            }
        }

		public void UpgradeUnits(ArmyContainerBase container)
		{
			for (int i = 0; i < container.CellsCount; ++i)
			{
				BuildQueueElem data = container.GetCellData(i);
				Unit unit = data.Item as Unit;
				// Only units of the same type at a lower level are replaced, and the count is
				// kept: 4 units at level 1 with a target of 3 become 4 units at level 3. Units at
				// equal or higher levels are left alone.
				if (unit != null && unit.BalanceData.Type == TargetUnitLevel.BalanceData.Type && unit.BalanceData.Level < TargetUnitLevel.BalanceData.Level)
				{
					container.SetCellData (i, new BuildQueueElem
					{
						Item = new Unit (TargetUnitLevel.BalanceData.Edid),
						Count = data.Count
					});
				}
			}
		}

        public override void AddStatisticsData(StatisticsBuilder builder)
        {
            base.AddStatisticsData(builder);
            // Statistics record the target level's id under the key itm.
            builder.Append("itm", TargetUnitLevel.BalanceData.GetId());
        }

        #region Save & Load
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }
        #endregion
    }
}

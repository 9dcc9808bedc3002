/*
 * Turns a requested army layout into a hire order for a player-owned army object.
 * ComputeArmyToHire compares the current and requested cells and splits the request into units
 * kept in place, units to hire and a gold reward for dropped units. Execute validates the layout
 * and each unit to be hired, then either hires instantly at normal price, hires instantly for
 * premium, or leaves a HireArmyComponent running. In each path the price is spent before the army
 * cells are rewritten.
 */
using System;
using Heroes.Common.Game;
using Newtonsoft.Json;
using Heroes.Common.Game.Map;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Operations
{
    public class HireArmyRequest : ISharedOperation
    {
        public int Code { get { return (int)OperationCode.HireArmy; } }

        [JsonProperty]
        public NetworkId ArmyComponent { get; set; }
        [JsonProperty]
        public ArmySquad NewArmy { get; set; }
        [JsonProperty]
        public bool Instant { get; set; }

        /// <summary>
        /// Raised when a premium unit has no unexpired activation; _id is serialized so the
        /// localized text can still name the unit.
        /// </summary>
        public class PremiumUnitIsNotAvailableException : TempErrorException
        {
            [JsonProperty]
            private int _id;

            public PremiumUnitIsNotAvailableException(int id)
            {
                _id = id;
            }

            public override string ToLocalizedText(Localization locale)
            {
                // The message key is built from the unit's UnitType, and %name% is replaced by the
                // localized name of the unit's Type.
                var ubd = Balance.Balance.UnitsBalance.GetData(_id);
                return locale.GetTextForce(string.Format("Premium{0}IsNotAvailableException", ubd.UnitType.ToString())).
                    Replace("%name%", 
                            locale.GetTextForce(string.Format("unit_{0}_name", ubd.Type)));
            }
        }

        /// <summary>
        /// Instant price of a running hire: the hire price of its ArmyToHire combined with its
        /// remaining time by ContractBase.ComputeInstantPrice.
        /// </summary>
        public static ItemStorage ComputeArmyInstantPrice(HireArmyComponent contract)
        {
            return ContractBase.ComputeInstantPrice(HireArmyComponent.ComputeHirePrice(contract.ArmyToHire), 
                                                    contract.GetTimeLeft());
        }

        public static void ComputeArmyToHire(ArmyContainerBase originalArmy, ArmyContainerBase newArmy,
                                             out ArmySquad newCurrentArmy, out ArmySquad armyToHire, out ItemStorage removedArmyReward)
        {
            // delta holds, per unit item, the count in the new army minus the count in the
            // original one. A positive count means net new units and a negative count means units
            // dropped.
            ItemStorage delta = new ItemStorage();

            for (int i = 0; i < newArmy.CellsCount; i++)
            {
                BuildQueueElem cell = newArmy.GetCellData(i);
                if (cell.Count > 0)
                {
                    delta.Add(cell.Item, cell.Count);
                }
            }

            for (int i = 0; i < originalArmy.CellsCount; i++)
            {
                BuildQueueElem cell = originalArmy.GetCellData(i);
                if (cell.Count > 0)
                {
                    delta.Subtract(cell.Item, cell.Count);
                }
            }
            // unitsToRemove starts as a copy of delta and is drawn down as net new units are
            // assigned to cells; negative counts are clamped to zero where they are read.
            var unitsToRemove = delta.Clone();
            
            armyToHire = new ArmySquad();
            newCurrentArmy = new ArmySquad();
            // We need to locate items in the same slots first
            for (int i = 0; i < newArmy.CellsCount; i++)
            {
                // A cell that keeps the same item keeps min(old, new) units in place and hires
                // only the increase. For example, old A×3 and new A×5 keeps 3 and hires 2, while
                // new A×2 keeps 2 and hires none.
                BuildQueueElem cell = newArmy.GetCellData(i);
                if (cell.Count > 0)
                {
                    BuildQueueElem presentCell = originalArmy.GetCellData(i);
                    if (presentCell.Count > 0 && presentCell.Item == cell.Item)
                    {
                        int countDiff = cell.Count - presentCell.Count;
                        countDiff = Math.Max(countDiff, 0);
                        if(countDiff > 0)
                        {
                            armyToHire.SetCellData(i, new BuildQueueElem() { Item = cell.Item, Count = countDiff });
                            unitsToRemove.Subtract(cell.Item, countDiff);
                        }
                        newCurrentArmy.SetCellData(i, new BuildQueueElem() { Item = cell.Item, Count = Math.Min(presentCell.Count, cell.Count)});
                    }
                }
            }
            // This pass fills the cells still empty: each hires up to the item's remaining net
            // increase, and the rest counts as units moved from other cells. Example: original
            // cell0 A×3 with new cell1 A×3 gives delta A=0, so nothing is hired and cell1 keeps
            // A×3; new cell0 A×5 plus cell1 B×1 hires A×2 and B×1.
            for (int i = 0; i < newArmy.CellsCount; i++)
            {
                if(newCurrentArmy.GetCellData(i).Count <= 0)
                {
                    BuildQueueElem cell = newArmy.GetCellData(i);
                    if (cell.Count > 0)
                    {
                        int removedCount = Math.Max(0, unitsToRemove.GetItemCount(cell.Item));
                        int toAddCount = Math.Min(cell.Count, removedCount);
                        if(toAddCount > 0)
                        {
                            armyToHire.SetCellData(i, new BuildQueueElem() { Item = cell.Item, Count = toAddCount });
                            unitsToRemove.SetItemCount(cell.Item, removedCount - toAddCount);
                        }
                        if(toAddCount < cell.Count)
                        {
                            newCurrentArmy.SetCellData(i, new BuildQueueElem() { Item = cell.Item, Count = cell.Count - toAddCount });
                        }
                    }
                }
            }
            // Only items with a negative delta, meaning dropped from the army, that also have a
            // build price add to the reward; units that only changed cells add nothing.
            removedArmyReward = new ItemStorage(CurrencyItem.Gold, 0);
            foreach (var item in delta.Items)
            {
                if (item.Value < 0 && (item.Key as Unit).BalanceData.BuildPrice != null)
                {
                    // 50% first
                    removedArmyReward.Add((item.Key as Unit).BalanceData.BuildPrice, -item.Value * 50, 100);
                }
            }
        }

        public OperationResult Execute(IGameContext context)
        {
            var obj = MapOperationHelper.GetMineObject(context, ArmyComponent);
            if (obj == null)
                throw new Exception("can't find army");

            // An object can hold only one HireArmyComponent at a time, so a new hire is refused
            // while one exists.
            var hiringArmy = obj.GetComponent<HireArmyComponent>();
            if (hiringArmy != null)
                throw new Exception("hire army already in progress");

            IArmy army = obj.GetComponent<IArmy>();
            ArmyHelper.ValidateArmy(army, NewArmy);

            ArmySquad newCurrentArmy;
            ArmySquad armyToHire;
            ItemStorage removedArmyReward;
            ComputeArmyToHire(army.GetArmyContainer(), NewArmy, out newCurrentArmy, out armyToHire, out removedArmyReward);
            
            var availableUpgrades = context.GetPrivateProfile().GetAvailableUnitsUpgrades();
            // Each hired unit must be unlocked at exactly its level in the available upgrades and
            // have a non-zero build price. A premium unit must also have an activation state whose
            // expiration time is later than the profile's current think time.
            for (int i = 0; i < armyToHire.CellsCount; i++)
            {
                var cell = armyToHire.GetCellData(i);
                if (cell.Item != null && cell.Count > 0)
                {
                    var unit = ((Unit)cell.Item);
                    var unitUpgradeLevel = availableUpgrades[unit.BalanceData.Type];
                    if (!unitUpgradeLevel.Unlocked || unitUpgradeLevel.UnitBalanceData.Level != unit.BalanceData.Level)
                        throw new Exception("unit is not available");

                    if (unit.BalanceData.BuildPrice == null || unit.BalanceData.BuildPrice.IsZero())
                        throw new Exception("can't hire unit without price");

                    if(Balance.Balance.ShopBalance.IsPremiumUnit(unit.BalanceData.Type))
                    {
                        var userActivState = context.GetPrivateProfile().UnitActivationStates.
                            Find((UnitActivationState x) => x.UnitType == unit.BalanceData.Type);
                        if(userActivState == null || userActivState.ExpirationTime <= context.GetPrivateProfile().CurrentThinkTime)
                            throw new PremiumUnitIsNotAvailableException(unit.BalanceData.Id);
                    }
                }
            }

            // IsHireInstant takes precedence over the Instant flag: such armies pay the normal
            // hire price, and the component is created, activated and force-finished at once.
            if(army.IsHireInstant())
            {
                // Instant
                if(!context.GetPrivateProfile().Spend("ha", HireArmyComponent.ComputeHirePrice(armyToHire)))
                    throw new Exception("not enough money");
                context.GetPrivateProfile().Add("ha", removedArmyReward);

                for (int i = 0; i < army.GetArmyContainer().CellsCount; i++)
                    army.GetArmyContainer().SetCellData(i, newCurrentArmy.GetCellData(i));

                var forceComp = obj.AddComponent<HireArmyComponent>();
                forceComp.Init(armyToHire);
                forceComp.Activate();
                forceComp.ForceFinish();
            }
            else if (Instant)
            {
                // Premium
                HireArmyComponent hireComp = null;
                // The component is added before paying because the premium price depends on its
                // remaining time. The finally block removes it if any step throws before hireComp
                // is set to null, and keeps it once the hire has finished.
                try
                {
                    hireComp = obj.AddComponent<HireArmyComponent>();
                    hireComp.Init(armyToHire);
                    if (!context.GetPrivateProfile().Spend("ha", ComputeArmyInstantPrice(hireComp)))
                        throw new Exception("not enough premium");
                    context.GetPrivateProfile().Add("ha", removedArmyReward);

                    for (int i = 0; i < army.GetArmyContainer().CellsCount; i++)
                        army.GetArmyContainer().SetCellData(i, newCurrentArmy.GetCellData(i));

                    hireComp.Activate();
                    hireComp.ForceFinish();
                    hireComp = null;
                }
                finally
                {
                    if (hireComp != null)
                        obj.RemoveComponent(hireComp);
                }
            }
            else
            {
                // Normal
                if(!context.GetPrivateProfile().Spend("ha", HireArmyComponent.ComputeHirePrice(armyToHire)))
                    throw new Exception("not enough money");
                context.GetPrivateProfile().Add("ha", removedArmyReward);

                for (int i = 0; i < army.GetArmyContainer().CellsCount; i++)
                    army.GetArmyContainer().SetCellData(i, newCurrentArmy.GetCellData(i));

                // Here the component is activated but not finished, so the hire keeps running on
                // the object, and the check near the top refuses further hires while it exists.
                var forceComp = obj.AddComponent<HireArmyComponent>();
                forceComp.Init(armyToHire);
                forceComp.Activate();
            }

            // Records the requested layout, not the split result, as the last hired army in all
            // three paths.
            army.GetLastHiredArmyContainer().CopyFrom(NewArmy);

            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

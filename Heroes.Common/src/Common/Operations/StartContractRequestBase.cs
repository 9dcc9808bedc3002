/*
 * Shared flow for operations that start a contract component on a player-owned map object.
 * Subclasses supply the base checks, create the contract component and list the contracts
 * competing for slots. Execute either finishes the contract at once for a client-supplied
 * InstantPrice, or places it in slot 0, or in slot 1 for a matching ExtraSlotPrice, and then
 * spends the price. Any failure after creation removes the component again, and ComputePrices runs
 * the same steps as a dry run to quote prices.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Thrown when the player cannot afford a contract's original price; like
    /// NeedExtraSlotException it is fatal, while NoAvailableSlotsException is temporary.
    /// </summary>
    public class NotEnoughResources : FatalErrorException
    {
    }

    public class NeedExtraSlotException : FatalErrorException
    {
    }

    public class NoAvailableSlotsException : TempErrorException
    {
    }

    public abstract class StartContractRequestBase : ISharedOperation
    {
        public abstract int Code { get; }

        [JsonProperty]
        public NetworkId Id { get; set; }
        [JsonProperty]
        public ItemStorage InstantPrice { get; set; }
        [JsonProperty]
        public ItemStorage ExtraSlotPrice { get; set; }

        public event Action<ContractBase> OnContractCreatedEvent;

        /// <summary>
        /// CreateContract adds a component to obj, so callers must remove it when the start is
        /// abandoned.
        /// </summary>
        public abstract void CheckBaseConditions(IGameContext context, NetworkObject obj);
        public abstract ContractBase CreateContract(IGameContext context, NetworkObject obj);
        public abstract List<ContractBase> GetActiveContracts(IGameContext context, NetworkObject obj);

        /// <summary>
        /// Returns null when slot 0 is free and throws NoAvailableSlotsException when slot 1 is
        /// also busy. Otherwise it prices the extra slot from the contract's final length.
        /// </summary>
        public ItemStorage GetExtraSlotPriceIfNeeded(List<ContractBase> activeContracts, ContractBase contract)
        {
            // slot0 is active and slot1 is free
            if(activeContracts.Find(x => x.SlotId == 0) == null)
                return null;
            if(activeContracts.Find(x => x.SlotId == 1) != null)
                throw new NoAvailableSlotsException();
            return ContractBase.ComputeExtraSlotPrice(contract.GetFinalLength());
        }

        /// <summary>
        /// Quotes prices without starting anything: the temporary contract is removed in finally.
        /// activeContracts is read before it is created, so the new contract is not counted, and
        /// extraSlotPrice is null when slot 0 is free.
        /// </summary>
        public void ComputePrices(IGameContext context, out ItemStorage originalPrice, out ItemStorage extraSlotPrice, out List<ContractBase> activeContracts)
        {
            var obj = MapOperationHelper.GetMineObject(context, Id);
            activeContracts = GetActiveContracts(context, obj);
            ContractBase contract = null;
            try
            {
                CheckBaseConditions(context, obj);
                contract = CreateContract(context, obj);
                extraSlotPrice = GetExtraSlotPriceIfNeeded(activeContracts, contract);
                originalPrice = contract.GetOriginalPrice();
            }
            finally 
            {
                // clearup
                if(contract != null)
                    contract.NetObject.RemoveComponent(contract);
            }
        }

        private void LogStart(IGameContext context, ContractBase contract)
        {
            var stat = new StatisticsBuilder("cts");
            contract.AddStatisticsData(stat);
            context.GetPrivateProfile().LogStatistics(stat, false);
        }

        public OperationResult Execute(IGameContext context)
        {
            // Instant finish and extra slot exclude each other; with neither set, the contract
            // goes to slot 0.
            if (InstantPrice != null && ExtraSlotPrice != null)
                throw new Exception("can't use extra slot and instant flags simultaniously");

            var obj = MapOperationHelper.GetMineObject(context, Id);
            CheckBaseConditions(context, obj);

            // Instant up to finish
            var contract = CreateContract(context, obj);
            try
            {
                //Look for forceFinish currency flag
                if (InstantPrice != null)
                {
                    // The client's InstantPrice must equal the price recomputed from the original
                    // price and final length, so a stale quote fails instead of charging a
                    // different amount.
                    if(!ContractBase.ComputeInstantPrice(contract.GetOriginalPrice(), contract.GetFinalLength()).Equals(InstantPrice))
                        throw new Exception("InstantPrice mismatch");
                    if(!context.GetPrivateProfile().Items.IsEnough(InstantPrice))
                        throw new Exception("not enough premium for instant upgrade");
                    // Instant contracts take slot 0 and are activated, paid for, logged and
                    // force-finished in that order.
                    contract.SlotId = 0;
                    contract.Activate();
					context.GetPrivateProfile().Spend(InstantPrice, (StatisticsBuilder statBuilder) =>
                        {
                            statBuilder.Append("cs", "cst");
                            contract.AddStatisticsData(statBuilder);
                        });
                    LogStart(context, contract);
                    contract.ForceFinish();
                }
                else
                {
                    // Look for slots busyness
                    var activeContracts = GetActiveContracts(context, obj);
                    activeContracts.Remove(contract); // The current started contract should exclude from consideration
                    var extraSlotPriceCalculated = GetExtraSlotPriceIfNeeded(activeContracts, contract);
                    // The client must send ExtraSlotPrice exactly when one is needed, with the
                    // computed value. Leaving it out when needed throws NeedExtraSlotException;
                    // sending it when not needed, or with another value, throws a mismatch.
                    if(ExtraSlotPrice == null && extraSlotPriceCalculated != null)
                        throw new NeedExtraSlotException();
                    if((ExtraSlotPrice != null && extraSlotPriceCalculated == null) || 
                       (ExtraSlotPrice != null && extraSlotPriceCalculated != null && !ExtraSlotPrice.Equals(extraSlotPriceCalculated)))
                        throw new Exception("ExtraSlotPrice mismatch");

                    // check for available premium for extra slot
                    if(!context.GetPrivateProfile().Items.IsEnough(contract.GetOriginalPrice()))
                        throw new NotEnoughResources();
                    if (ExtraSlotPrice != null && !context.GetPrivateProfile().Items.IsEnough(contract.GetOriginalPrice().Clone().Add(ExtraSlotPrice)))
                        throw new Exception("not enough premium for extra slot");
                    if(!context.GetPrivateProfile().Items.IsEnough(contract.GetOriginalPrice()))
                    {
                        // return extraslot
                        if (ExtraSlotPrice != null)
                            context.GetPrivateProfile().Add("", ExtraSlotPrice);
                        throw new Exception("something bad happend, isEnough above works wrong");
                    }

                    // all checks passed, now we actually spend premium and activate contract
                    contract.SlotId = ExtraSlotPrice == null ? 0 : 1;
                    // A paid extra slot puts the contract in slot 1, otherwise slot 0. Activation
                    // comes before spending, and a throw in either step reaches the catch that
                    // removes the component.
                    contract.Activate();

                    if (ExtraSlotPrice != null)
                    {
                        context.GetPrivateProfile().Spend(ExtraSlotPrice, (StatisticsBuilder statBuilder) =>
                            {
                                statBuilder.Append("cs", "es");
                                contract.AddStatisticsData(statBuilder);
                            });
                    }
					context.GetPrivateProfile().Spend(contract.GetOriginalPrice(), (StatisticsBuilder statBuilder) =>
                        {
                            statBuilder.Append("cs", "cst");
                            contract.AddStatisticsData(statBuilder);
                        });

                    LogStart(context, contract);

                    // OnContractCreatedEvent is raised only on this path, not for instant
                    // contracts.
                    if (OnContractCreatedEvent != null)
                        OnContractCreatedEvent(contract);
                }
            }
            catch (Exception)
            {
                // Clearup
                contract.NetObject.RemoveComponent(contract);
                // The component is removed before rethrowing, so a failed start leaves no contract
                // on the object.
                throw;
            }
            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

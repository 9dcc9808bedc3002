/*
 * Finishes a running contract slot at once, paid either with one of the player's available ads or
 * with premium currency derived from the remaining time. The target is found on a player-owned
 * object by exact component type and slot id, and ForceFinish runs only after the chosen payment
 * has gone through.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Operations
{
    public class ForceFinishContractRequest : ISharedOperation
    {
        public int Code { get { return (int)OperationCode.ForceFinishContract; } }

        [JsonProperty]
        public NetworkId Id { get; set; }
        [JsonProperty]
        public Type ComponentType { get; set; }
        [JsonProperty]
        public int SlotId { get; set; }
        [JsonProperty]
        public bool WithAds { get; set; }
        public OperationResult Execute(IGameContext context)
        {
            var obj = MapOperationHelper.GetMineObject(context, Id);
            IForceFinish foundForceFinish = null;
            // The first component that implements IForceFinish, has exactly the runtime type
            // ComponentType and sits in SlotId is used; a null ComponentType finds nothing.
            foreach (var component in obj.Components)
            {
                if (component is IForceFinish && ComponentType != null && component.GetType() == ComponentType)
                {
                    var forceFinish = (IForceFinish)component;
                    if(forceFinish.SlotId == SlotId)
                    {
                        foundForceFinish = forceFinish;
                        break;
                    }
                }
            }
            if (foundForceFinish == null)
                throw new Exception("there is no IForceFinish");

            if (WithAds)
            {
                // The ad counter must be positive and drops by one per use, so a count of 1 allows
                // exactly one more ad finish.
                if (context.GetPrivateProfile().Counters.AdsAvailable <= 0)
                    throw new Exception("no more available ads");
                context.GetPrivateProfile().Counters.AdsAvailable -= 1;
                context.GetPrivateProfile().LogStatistics((new StatisticsBuilder("tr")).Append("cs", "cfn"), 
                        false);
            }
            else
            {
                // The premium cost comes from the remaining time, and a result of zero or less is
                // rejected rather than finishing for free.
                var time = CurrencyItem.TimeToPremium(foundForceFinish.GetTimeLeft());
                if (time <= 0)
                    throw new Exception("can't force finish with premium <= 0");
                var isp = new ItemStorage(CurrencyItem.Premium, time);
                if(!context.GetPrivateProfile().Items.IsEnough(isp))
                    throw new Exception("there is no enough premium");
                // IsEnough is checked first so Spend only runs when the premium is there; the
                // callback tags the spend statistics and adds the contract's own data.
                context.GetPrivateProfile().Spend(isp, (StatisticsBuilder statBuilder) =>
                    {
                        statBuilder.Append("cs", "cfn");
                        foundForceFinish.AddStatisticsData(statBuilder);
                    });
            }
            foundForceFinish.ForceFinish();
            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

/*
 * Cancels a running contract on a player-owned map object and refunds half of the contract's
 * original price to the private profile before calling Cancel on it.
 */
using System;
using Newtonsoft.Json;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Balance;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Used to cancel upgrade building mine object operation 
    /// </summary>
    public class CancelContractRequest : ISharedOperation
    {
        public int Code { get { return (int)OperationCode.CancelUpgrade; } }

        [JsonProperty]
        public NetworkId Id { get; set; }
        [JsonProperty]
        public Type ComponentType { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            var obj = MapOperationHelper.GetMineObject(context, Id);
            ICancelContract cancelUpgrade = null;
            // A component is taken only if it implements ICancelContract and its runtime type
            // equals ComponentType exactly. A null ComponentType matches nothing, and with several
            // matches the last one wins because the loop does not stop early.
            foreach (var component in obj.Components)
            {
                if (component is ICancelContract && ComponentType != null && component.GetType() == ComponentType)
                    cancelUpgrade = (ICancelContract)component;
            }
            if (cancelUpgrade == null)
                throw new Exception("no upgrade in progress");
            // Example: an original price of 100 gold refunds 50; the multiplication works on the
            // Clone() result rather than on the stored price.
            context.GetPrivateProfile().Add("ccl", (cancelUpgrade.GetOriginalPrice().Clone().Multiply(0.5m)));

            cancelUpgrade.Cancel();
            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

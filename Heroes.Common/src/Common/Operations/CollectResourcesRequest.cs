/*
 * Moves a requested Amount of produced resources from an owned object's
 * ResourceProductionComponent into the player's storage, then publishes a CartCollected quest
 * message with the same amount.
 */
using System;
using Newtonsoft.Json;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Balance;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Operations
{
    public class CollectResourcesRequest : ISharedOperation
    {
        public int Code { get { return (int)OperationCode.CollectResources; } }

        [JsonProperty]
        public NetworkId Id { get; set; }
        [JsonProperty]
        public ItemStorage Amount { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            var obj = MapOperationHelper.GetMineObject(context, Id);
            var resProd = obj.GetComponent<ResourceProductionComponent>();
            if(resProd == null)
                throw new Exception("can't find component in object");
            // Capacity is checked before Collect is called, so a request that would overflow
            // storage fails before the producer is asked for anything.
            if(!context.GetPrivateProfile().CanAdd(Amount))
                throw new Exception("not enough capacity to store");
            if(!resProd.Collect(Amount))
                throw new Exception("not enough resources to collect");
            context.GetPrivateProfile().Add("crs", Amount);
            // The quest message is published only after the items were added, so quests see only
            // completed collections.
            Balance.Balance.Instance.Publish(context.GetQuestExecutionContext(), new CartCollected(){ Items = Amount });
            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

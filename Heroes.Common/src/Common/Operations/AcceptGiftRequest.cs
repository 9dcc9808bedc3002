/*
 * Moves the items of one pending gift, picked by its index in the profile's gift list, into the
 * profile, and then removes that gift from the list.
 */
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class AcceptGiftRequest : ISharedOperation
    {
        public int Code { get { return 37; } }

        [JsonProperty]
        public int GiftId { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            var gift = context.GetPrivateProfile().Gifts[GiftId];
            var et = gift.ExpirationTime;
            // A zero-second expiration means the gift never expires; an expired gift is still
            // removed, but its items are not added.
            if(et.Seconds == 0 || Time.Now <= gift.ExpirationTime)
            {
                context.GetPrivateProfile().Add("gft", gift.Items);
            }
            context.GetPrivateProfile().Gifts.RemoveAt(GiftId);
            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

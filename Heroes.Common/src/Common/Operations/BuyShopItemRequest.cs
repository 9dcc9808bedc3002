/*
 * Buys a shop item from balance data and applies it to the player's private profile. Unknown or
 * closed items are rejected, and a paid in-app item is let through only when cheats are enabled;
 * free items and items not bought in-app pass straight to Apply.
 */
using System;
using Heroes.Common.Game;
using Newtonsoft.Json;
using Heroes.Common.Balance;

namespace Heroes.Common.Operations
{
    public class BuyShopItemRequest : ISharedOperation
    {
        public int Code
        {
            get { return 80; }
        }

        [JsonProperty]
        public int BalanceId { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            ShopData data = Balance.Balance.ShopBalance.GetData(BalanceId);
            if (data == null)
            {
                throw new Exception("can't find balance data");
            }
            if (!data.OpenedForSale)
            {
                throw new Exception("item is not opened for sale");
            }
            bool isFree = data.IsFree(context.GetPrivateProfile());
            // isFree is read before Apply runs, so it reflects the profile as it was before this
            // purchase.
            if (data.IsInAppPurchase && !isFree && !Cheats.Enabled)
            {
                throw new Exception("cheats not enabled at server side");
            }
            data.Apply(context.GetPrivateProfile(), false);

            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

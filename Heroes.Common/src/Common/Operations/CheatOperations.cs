/*
 * Holds operations that change the private profile directly: a cheat that grants items and hero
 * levels, an exchange of premium currency for a resource, and the message pair for store receipts.
 * CheatRequest runs only when Cheats.Enabled is set. ExchangePremiumRequest requires the client's
 * premium amount to match the server's own conversion before anything is spent.
 */
using System;
using Newtonsoft.Json;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Balance;

namespace Heroes.Common.Operations
{
    public class CheatRequest : ISharedOperation
    {
        public int Code
        {
            get { return 3; }
        }

        [JsonProperty]
        public ItemStorage ResourcesToCheat { get; set; }

        [JsonProperty]
        public int HeroLevelToAdd { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            if (!Cheats.Enabled)
            {
                throw new Exception("cheats not enabled at server side");
            }

            // A null ResourcesToCheat skips the grant, so a request can add levels only.
            if (ResourcesToCheat != null)
            {
                context.GetPrivateProfile().Add("cheat", ResourcesToCheat);
            }
            // A zero or negative HeroLevelToAdd runs no pass. Each pass rereads Hero.Level and
            // Hero.Exp and adds exactly the gap up to the next level's Exp. The loop stops early
            // at the last level that has balance data.
            for (int i = 0; i < HeroLevelToAdd; ++i)
            {
                HeroLevelDesc desc = Balance.Balance.HeroLevels.GetData("default").GetByLevel(context.GetPrivateProfile().Hero.Level + 1);
                if (desc == null)
                {
                    break;
                }
                context.GetPrivateProfile().AddExp(desc.Exp - context.GetPrivateProfile().Hero.Exp);
            }

            return new OperationResult()
            {
                Code = ErrorCode.Ok
            };
        }
    }

    public class ExchangePremiumRequest : ISharedOperation
    {
        public int Code
        {
            get { return 2; }
        }

        [JsonProperty]
        public int PremiumToSell { get; set; }

        [JsonProperty]
        public Item ResourceTypeToBuy { get; set; }

        [JsonProperty]
        public int ResourceCountToBuy { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            // Zero or negative amounts are rejected before any lookup.
            if (PremiumToSell <= 0)
            {
                throw new Exception("premium must be greater than 0");
            }
            if (PremiumToSell > context.GetPrivateProfile().Items.GetItemCount(CurrencyItem.Premium))
            {
                throw new Exception("not enough premium");
            }
            // The client's premium price must equal the server's conversion; for example, 10 sent
            // against 12 computed throws with both numbers in the message.
            int premiumToSell = CurrencyItem.ResourcesToPremium(ResourceTypeToBuy, ResourceCountToBuy);
            if (PremiumToSell != premiumToSell)
            {
                throw new Exception("PremiumToResources check failed: received=" + PremiumToSell + " computed=" + premiumToSell);
            }
            // Premium leaves before the resource arrives, and both calls share the "exch" tag.
            context.GetPrivateProfile().Spend("exch", new ItemStorage(CurrencyItem.Premium, PremiumToSell));
            context.GetPrivateProfile().Add("exch", new ItemStorage(ResourceTypeToBuy, ResourceCountToBuy));

            return new OperationResult()
            {
                Code = ErrorCode.Ok
            };
        }
    }

    public class InAppPurchaseRequest : IOperation
    {
        public int Code
        {
            get { return 4; }
        }
        [JsonProperty]
        public string Receipt { get; set; }
    }
    public class InAppPurchaseResponse
    {
        public enum State
        {
            Purchased,
            AlreadyPurchased,
            Canceled,
            Refunded,
            // the store's receipt did not check out: nothing is given, the purchase is dropped
            InvalidReceipt,
        }
        [JsonProperty]
        public State Result { get; set; }
        [JsonProperty]
        public int ShopItemId { get; set; }
    }
}

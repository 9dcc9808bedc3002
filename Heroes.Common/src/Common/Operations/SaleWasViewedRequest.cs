/*
 * Marks a sale as viewed by moving its next show time forward in the profile's shop items, using
 * the sale's show interval from the shop balance.
 */
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class SaleWasViewedRequest : ISharedOperation
    {
        public int Code { get { return 39; } }

        [JsonProperty]
        public int SaleId { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            var shopData = Balance.Balance.ShopBalance.GetData(SaleId);
            context.GetPrivateProfile().ShopItems.AddOrUpdate(SaleId, value =>
                    {
                        var tmInterval = shopData.SaleSettings.ShowTimeInterval.ToNetTime();
                        // With a positive interval, the time moves forward in whole steps until it
                        // is no longer before the current think time; for example, next 100,
                        // interval 30 and now 160 goes 100, 130, 160.
                        if (tmInterval.Seconds > 0)
                        {
                            var curTime = context.GetPrivateProfile().CurrentThinkTime;
                            while (value.NextShowTime < curTime)
                            {
                                value.NextShowTime += tmInterval;
                            }
                        }
                        else
                        {
                            // Without an interval, the time moves once by twice the sale's length;
                            // for example, start 0 and end 50 adds 100.
                            value.NextShowTime += (value.SaleEndTime - value.SaleStartTime) * 2;
                        }
                        return value;
                    });
            return new OperationResult {Code = ErrorCode.Ok};
        }
    }
}

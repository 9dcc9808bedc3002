/*
 * Sale limits read from JSON: the maximum purchase count, the sale duration, and the show-time
 * interval as TimeSpans.
 */
using System;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class ShopDataSaleSettings
    {
        [JsonProperty("maxPurchaseCount")]
        public int MaxPurchaseCount { get; set; }

        [JsonProperty("saleDuration")]
        public TimeSpan SaleDuration { get; set; }

        [JsonProperty("showTimeInterval")]
        public TimeSpan ShowTimeInterval { get; set; }
    }
}

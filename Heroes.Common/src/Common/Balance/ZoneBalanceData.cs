/*
 * A zone balance entry read from JSON: id and edid, an item price to unlock the zone and an exp
 * value, all exposed read-only, plus the id and edid accessors required by IGenericBalanceData.
 * FillSampleData sets the edid "test" and an unlock price of 100 gold, and leaves id, exp and
 * Disabled at their defaults.
 */
using Heroes.Common;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class ZoneBalanceData : IGenericBalanceData
    {
        [JsonProperty("edid")]
        private string _edid;

        [JsonProperty("id")]
        private int _id;

        [JsonProperty("unlockPrice")]
        private ItemStorage _unlockPrice;

        [JsonProperty("exp")]
        private int _exp;

        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        public ItemStorage UnlockPrice { get { return _unlockPrice; } }

        public int Exp { get { return _exp; } }

        public string GetEdid()
        {
            return _edid;
        }

        public int GetId()
        {
            return _id;
        }

        public void SetId(int id)
        {
            _id = id;
        }

        public void SetEdid(string edid)
        {
            _edid = edid;
        }

        public void FillSampleData()
        {
            _unlockPrice = new ItemStorage();
            _unlockPrice.Add(CurrencyItem.Gold, 100);

            _edid = "test";
        }
    }
}

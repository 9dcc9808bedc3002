/*
 * Shop item identified by an edid string, with its ShopData looked up from shop balance. Equality
 * and hashing use the edid, so separately created or deserialized instances with the same edid
 * match as dictionary keys.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Heroes.Common.Balance;

namespace Heroes.Common.Game
{
    public class ConsumableItem : Item
    {
        public string Edid { get { return _edid; } }

        /// <summary>
        /// Retries the lookup on first read, because deserialization skips it while balance is
        /// still loading.
        /// </summary>
        public ShopData BalanceData
        {
            get
            {
                if (_balanceData == null)
                    this.OnDeserializedMethod(new StreamingContext());
                return _balanceData;
            }
        }

        public ConsumableItem()
        {
        }

        public ConsumableItem(string edid)
        {
            _edid = edid;
            _balanceData = Balance.Balance.ShopBalance.GetData(edid);
        }

        public override string ToString()
        {
            return _edid.ToString();
        }

        public override int GetHashCode()
        {
            return _edid.GetHashCode() ^ GetType().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as ConsumableItem;
            return other != null && other._edid == _edid;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Returning early leaves _balanceData null, and the BalanceData getter fills it later.
            if (Balance.Balance.Instance.IsLoading)
                return;

            _balanceData = Balance.Balance.ShopBalance.GetData(_edid);
        }

        [JsonProperty("edid")]
        private string _edid;

        private ShopData _balanceData;
    }
}

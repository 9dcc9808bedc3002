using Heroes.Common.Balance;
using Heroes.Common.Newtonsoft.Json;

namespace Heroes.Server.Db {
    class BalanceDataDbRecord {
        public string Name { get; set; }

        [JsonProperty]
        public IBalanceDataContainer Data { get; set; }
    }
}

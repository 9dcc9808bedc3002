/*
 * Pairs a name with balance data; under CustomContractResolver only the JsonProperty-marked Data
 * is serialized.
 */
using Heroes.Common.Balance;
using Newtonsoft.Json;

namespace Heroes.Server.Db {
    class BalanceDataDbRecord {
        public string Name { get; set; }

        [JsonProperty]
        public IBalanceDataContainer Data { get; set; }
    }
}

/*
 * Response message that pairs a battle's log list entry with that battle's detailed log data.
 */
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class BattleLogDataResponse : IOperation
    {
        public int Code { get { return 24; } }

        [JsonProperty]
        public BattleLogEntry LogEntry { get; set; }

        [JsonProperty]
        public BattleLogData LogData { get; set; }
    }
}

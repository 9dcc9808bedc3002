/*
 * Response message that carries one page of battle log entries.
 */
using System.Collections.Generic;
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class BattleLogListResponse : IOperation
    {
        public int Code { get { return 22; } }

        [JsonProperty]
        public List<BattleLogEntry> LogList { get; set; }
    }
}

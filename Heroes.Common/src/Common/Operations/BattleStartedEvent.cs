using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// The battle starts; PriorityPlayer moves first.
    /// </summary>
    public class BattleStartedEvent : IOperation
    {
        public int Code { get { return 33; } }

        [JsonProperty]
        public long PriorityPlayer { get; set; }
    }
}

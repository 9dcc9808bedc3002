/*
 * Request message for a page of battle log entries of one list type, chosen by Offset and Count;
 * it uses public fields rather than properties.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class BattleLogListRequest : IOperation
    {
        [JsonProperty]
        public ListType LogListType;

        [JsonProperty]
        public int Offset;

        [JsonProperty]
        public int Count;

        public int Code
        {
            get { return 21; }
        }

        public enum ListType
        {
            Attack,
            Defence,
            Online
        };
    }
}

/*
 * Request message that posts a replay id with text to the chat room given by ChatRoomId.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class ShareBattleReplayRequest : IOperation
    {
        public int Code { get { return 41; } }
        
        [JsonProperty]
        public string Text { get; set; }
        [JsonProperty]
        public long ReplayId { get; set; }
        [JsonProperty]
        public string ChatRoomId { get; set; }
    }
}

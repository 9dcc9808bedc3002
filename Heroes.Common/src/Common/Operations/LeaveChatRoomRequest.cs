/*
 * Asks to leave chat room RoomId, the counterpart of JoinChatRoomRequest.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class LeaveChatRoomRequest : IOperation
    {
        public int Code { get { return 121; } }

        [JsonProperty]
        public string RoomId { get; set; }
    }
}

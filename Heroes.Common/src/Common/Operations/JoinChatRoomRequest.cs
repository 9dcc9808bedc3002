using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Enters a chat room; the server sends the room's ChatMessagesEvent before the response.
    /// </summary>
    public class JoinChatRoomRequest : IOperation
    {
        public int Code { get { return 120; } }

        [JsonProperty]
        public string RoomId { get; set; }
    }
}

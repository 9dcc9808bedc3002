using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Asks for a page of a chat room's messages; the server sends them in a ChatMessagesEvent
    /// (with an empty Messages list when there are none).
    /// </summary>
    public class GetChatMessagesRequest : IOperation
    {
        public int Code { get { return 122; } }

        [JsonProperty]
        public string RoomId { get; set; }
        /// <summary>
        /// the page ends before this message; 0 asks for the newest messages
        /// </summary>
        [JsonProperty]
        public long BeforeMessageId { get; set; }
    }
}

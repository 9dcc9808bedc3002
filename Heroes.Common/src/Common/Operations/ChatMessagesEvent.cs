using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Messages (and users) of a chat room: the room as the player joins it, the messages asked
    /// for with GetChatMessagesRequest, or new messages as they are written. An event with
    /// neither Users nor Messages tells that the player is no longer in the room.
    /// </summary>
    public class ChatMessagesEvent : IOperation
    {
        public int Code { get { return 123; } }

        [JsonProperty]
        public string RoomId { get; set; }
        /// <summary>
        /// all the users of the room; null when they did not change
        /// </summary>
        [JsonProperty]
        public List<ChatRoomUser> Users { get; set; }
        [JsonProperty]
        public List<ChatMessage> Messages { get; set; }
        /// <summary>
        /// messages of the room the player has not read, counted when the room reaches the client
        /// </summary>
        [JsonProperty]
        public int UnreadCount { get; set; }
    }
}

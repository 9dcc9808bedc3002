/*
 * One user of a chat room, as listed in ChatMessagesEvent.Users.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class ChatRoomUser
    {
        [JsonProperty]
        public long UserId { get; set; }
    }
}

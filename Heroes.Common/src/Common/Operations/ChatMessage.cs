using System.Collections.Generic;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// One message of a chat room. Ids rise with the time the server received the messages.
    /// </summary>
    public class ChatMessage
    {
        [JsonProperty]
        public long Id { get; set; }
        [JsonProperty]
        public MessageData Data { get; set; }

        public class MessageData
        {
            /// <summary>
            /// the author; 0 for a system message, whose Text is a text id filled from Variables
            /// </summary>
            [JsonProperty]
            public long UserId { get; set; }
            [JsonProperty]
            public string Text { get; set; }
            [JsonProperty]
            public List<KeyValuePair<string, object>> Variables { get; set; }
            [JsonProperty]
            public Time CreatedAt { get; set; }
            [JsonProperty]
            public ItemStorage Reward { get; set; }
            /// <summary>
            /// the battle of a shared replay (ShareBattleReplayRequest); 0 when none
            /// </summary>
            [JsonProperty]
            public long BattleReplayId { get; set; }
        }
    }
}

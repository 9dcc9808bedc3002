/*
 * Writes a debug line for a server event sent to a set of players, turning its BSON payload into
 * readable JSON text. Nothing is decoded or built unless the network logger has debug enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Heroes.Common.Game;
using log4net;

namespace Heroes.Common.Operations
{
    public class OperationEvent
    {
        [JsonProperty]
        public short OperationCode { get; set; }

        [JsonProperty]
        public byte[] Data { get; set; }

        /// <summary>
        /// Same number as AuthKeyEvent.Code; that event carries a username and password, so its
        /// payload is left out of the log.
        /// </summary>
        private const short AuthKeyOperationCode = 9;

        private static readonly ILog netlog = LogManager.GetLogger(typeof(network));
        private static readonly ILog log = LogManager.GetLogger(typeof(OperationEvent));

        public void ToLog(System.Collections.Generic.IEnumerable<string> playerIds)
        {
            if (netlog.IsDebugEnabled)
            {
                byte[] bytes = Data;
                string dataString = "";
                if (bytes != null && OperationCode != AuthKeyOperationCode)
                {
                    using (Newtonsoft.Json.Bson.BsonDataReader reader = new Newtonsoft.Json.Bson.BsonDataReader(new System.IO.MemoryStream(bytes)))
                    {
                        dataString = Newtonsoft.Json.Linq.JToken.ReadFrom(reader).ToString();
                    }
                }
                System.Text.StringBuilder playerIdsString = new System.Text.StringBuilder();
                int count = 0;
                // Null ids are skipped. The id that brings the count to 33 is written and followed
                // by "...", so at most 33 ids appear. A list that ends sooner keeps a trailing
                // comma.
                foreach (string id in playerIds)
                {
                    if (id != null)
                    {
                        playerIdsString.Append(id);
                        if (++count > 32)
                        {
                            playerIdsString.Append("...");
                            break;
                        }
                        playerIdsString.Append(',');
                    }
                }
                string logMessage = String.Format("Event #{0}, userId {1}\n{2}", "#", playerIdsString.ToString(), dataString);
                netlog.Debug(logMessage);
            }
        }
    }
}

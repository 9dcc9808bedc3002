/*
 * Holds a client request in transit: a sequence number, an operation code, a timestamp and a BSON
 * payload. ToLog renders it as a debug line, naming the code through BsonOperationCode and
 * printing the payload as JSON text.
 */
using System;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using System.IO;
using log4net;
using Heroes.Common.Game;

namespace Heroes.Common.Operations
{
    public class OperationRequest
    {
        [JsonProperty]
        public int PacketSequenceNumber { get; set; }

        [JsonProperty]
        public short OperationCode { get; set; }

        [JsonProperty]
        public int TimeStamp { get; set; }

        [JsonProperty]
        public byte[] Data { get; set; }

        /// <summary>
        /// Code 0 is AuthenticateRequest, whose payload includes Password, so ToLog leaves that
        /// payload out.
        /// </summary>
        private const short AuthenticateOperationCode = 0;

        private static readonly ILog netlog = LogManager.GetLogger(typeof(network));
        private static readonly ILog log = LogManager.GetLogger(typeof(OperationRequest));
        public void ToLog(string userId)
        {
            if (netlog.IsDebugEnabled)
            {
                BsonOperationCode localOperationCode = (BsonOperationCode)OperationCode;
                byte[] bytes = Data;
                string dataString = "";
                if (bytes != null && OperationCode != AuthenticateOperationCode)
                {
                    using (BsonDataReader reader = new BsonDataReader(new MemoryStream(bytes)))
                    {
                        dataString = JToken.ReadFrom(reader).ToString();
                    }
                }
                // {1} takes the sequence number and {0} the timestamp, so the line reads "Request
                // #seq, ts time".
                string logMessage = String.Format("Request #{1}, ts {0}, userId {2}, opCode: {3}\n{4}",
                    TimeStamp, PacketSequenceNumber, userId, localOperationCode.ToString(), dataString);
                netlog.Debug(logMessage);
            }
        }
    }
}

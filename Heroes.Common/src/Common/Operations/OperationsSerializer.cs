/*
 * Turns a server response back into a result or an exception, and logs responses. Extract reads
 * the BSON payload through BsonHelper: a deserialized Exception is rethrown, a value of the
 * requested type is returned, and anything else yields the type's default. With no payload, a
 * negative ReturnCode becomes an UnknownExceptionAtServer carrying DebugMessage. OperationResult
 * is the small status value that shared operations return after running.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using System.IO;
using log4net;

namespace Heroes.Common.Operations
{
    public class UnknownExceptionAtServer : Exception
    {
        public UnknownExceptionAtServer(string e) : base(e)
        {}
    }

    public class OperationResponse
    {
        [JsonProperty]
        public short ReturnCode { get; set; }
        [JsonProperty]
        public string DebugMessage { get; set; }
        [JsonProperty]
        public int PacketSequenceNumber { get; set; }
        [JsonProperty]
        public byte[] Data { get; set; }

        /// <summary>
        /// Set on every Extract call before any throw, so it is true even when extraction failed.
        /// </summary>
        public bool WasExtracted { get; private set; }

        private static readonly ILog netlog = LogManager.GetLogger(typeof(network));
        private static readonly ILog log = LogManager.GetLogger(typeof(OperationResponse));

        public T Extract<T>()
        {
            WasExtracted = true;
            if (Data != null)
            {
                Object extracted = BsonHelper.FromBson(new System.IO.MemoryStream(Data), null);
                if (extracted is Exception)
                {
                    throw (Exception)extracted;
                }
                else
                {
                    if (extracted is T)
                    {
                        return (T)extracted;
                    }
                    else
                    {
                        // A payload of another type is dropped silently; for example,
                        // Extract<string> on a list payload returns null.
                        return default(T);
                    }
                }
            }
            else
            {
                // Zero or positive codes with no payload return default(T).
                if (ReturnCode < 0)
                {
                    throw new UnknownExceptionAtServer(DebugMessage);
                }
            }
            return default(T);
        }

        public object Extract()
        {
            return Extract<object>();
        }

        public void ToLog(string userId)
        {
            // && binds tighter than ||, so either debug logging or a negative ReturnCode with
            // fatal logging on is enough to build the message.
            if (netlog.IsDebugEnabled || ReturnCode < 0 && log.IsFatalEnabled)
            {
                byte[] bytes = Data;
                string sequenceString = "";
                if (PacketSequenceNumber != 0)
                {
                    sequenceString = PacketSequenceNumber.ToString();
                }
                string dataString = "";
                if (bytes != null)
                {
                    using (BsonDataReader reader = new BsonDataReader(new MemoryStream(bytes)))
                    {
                        dataString = JToken.ReadFrom(reader).ToString();
                    }
                }
                string logMessage = String.Format("Response #{0}, userId {1}\nmessage: {2}\n{3}",
                    sequenceString, userId, DebugMessage, dataString);
                // Negative codes go only to the fatal log, never also to the network debug log.
                if (ReturnCode < 0)
                {
                    log.Fatal(logMessage);
                    return;
                }
                netlog.Debug(logMessage);
            }
        }
    }

    public struct OperationResult
    {
        public ErrorCode Code { get; set; }
        public string Message { get; set; }
    }
}

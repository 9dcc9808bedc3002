/*
 * NetworkProtocol serializes operation requests to BSON and sends them over the client's socket,
 * stamping each with an increasing sequence number. Requests sent with a callback are remembered
 * in a list under that number. When Client.Service passes in a response, OnResponse finds the
 * matching entry, removes it and invokes its callback. It then extracts the response if the
 * callback did not.
 */
using System.Collections.Generic;
using Heroes.Common;
using Heroes.Common.Operations;
using log4net;

namespace Heroes.Client.NetworkClient {
    public class NetworkProtocol {
        public static readonly ILog log = LogManager.GetLogger(typeof (NetworkProtocol));

        private Client _client;
        /// <summary>
        /// Holds the last number handed out; it is pre-incremented, so the first request gets 1.
        /// </summary>
        protected int _packetSequenceNumber;
        protected List<RequestQueue> _sentRequests = new List<RequestQueue>();

        protected Client Client {
            get { return _client; }
        }

        public NetworkProtocol(Client client) {
            _client = client;
        }

        public void SendRequest(OperationRequest request) {
            request.PacketSequenceNumber = ++_packetSequenceNumber;
            request.ToLog("");

            byte[] data = BsonHelper.ToBson(request);
            _client.Socket.Send(data);
        }

        public void SendBsonOperation<T>(T data, int timestamp) where T : IOperation {
            var req = new OperationRequest();
            req.OperationCode = (short)data.Code;
            req.Data = BsonHelper.ToBson(data);
            req.TimeStamp = timestamp;
            SendRequest(req);
        }

        public void SendBsonOperation<T>(T data, int timestamp, RequestQueue.OnResponseDelegate onResponse)
            where T : IOperation {
            SendBsonOperation(data, timestamp);
            // The entry reuses _packetSequenceNumber because the send above has just incremented
            // it to this request's number. Adding it after the send works because responses are
            // only processed later, inside Service.
            _sentRequests.Add(new RequestQueue { SequenceNumber = _packetSequenceNumber, OnResponse = onResponse });
        }

        public void OnResponse(OperationResponse operationResponse) {
            int seqNumber = operationResponse.PacketSequenceNumber;
            // A response with no entry, such as one for a request sent without a callback, skips
            // the callback step.
            int ind = _sentRequests.FindIndex(elem => elem.SequenceNumber == seqNumber);
            if (ind != -1) {
                RequestQueue queueData = _sentRequests[ind];
                // The entry is removed before the callback runs, so a repeated response with the
                // same number finds nothing and is not dispatched twice.
                _sentRequests.RemoveAt(ind);
                queueData.OnResponse(operationResponse);
            }

            // The response is extracted here even when no callback matched, unless the callback
            // already did it.
            if (!operationResponse.WasExtracted)
                operationResponse.Extract();
        }
    }
}

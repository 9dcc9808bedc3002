/*
 * NetworkProtocolEx is a facade over NetworkProtocol that stamps each BSON operation with the
 * Seconds value of the connection's CurrentThinkTime. ExecuteSharedOperation first executes the
 * operation locally against the connection. Only when that returns ErrorCode.Ok does it send the
 * operation to the server, so the local change is applied before the request leaves.
 */
using Heroes.Common.Operations;
using Heroes.Common;
using log4net;

namespace Heroes.Client.NetworkClient {
    public class NetworkProtocolEx {
        private NetworkConnection _connection;
        private NetworkProtocol _protocol;

        public NetworkProtocolEx(NetworkConnection connection, NetworkProtocol protocol) {
            _connection = connection;
            _protocol = protocol;
        }

        public void SendRequest(OperationRequest request) {
            _protocol.SendRequest(request);
        }

        public void SendBsonOperation<T>(T data) where T : IOperation {
            _protocol.SendBsonOperation(data, _connection.CurrentThinkTime.Seconds);
        }

        public void SendBsonOperation<T>(T data, RequestQueue.OnResponseDelegate onResponse) where T : IOperation {
            _protocol.SendBsonOperation(data, _connection.CurrentThinkTime.Seconds, onResponse);
        }

        /// <summary>
        /// On any non-Ok result nothing is sent; the code and message are logged and the result is
        /// returned so the caller can react.
        /// </summary>
        public OperationResult ExecuteSharedOperation<TOperation>(TOperation request) where TOperation : ISharedOperation {
            OperationResult result = request.Execute(_connection);
            if (result.Code == ErrorCode.Ok) {
                SendBsonOperation(request);
            } else {
                log.Error("Error code: " + result.Code + ", message: " + result.Message);
            }
            return result;
        }

        public static readonly ILog log = LogManager.GetLogger(typeof (NetworkProtocolEx));
    }
}

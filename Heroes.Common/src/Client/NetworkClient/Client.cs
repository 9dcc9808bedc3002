/*
 * Client wraps an IClientSocket with a NetworkProtocol for requests and responses and a
 * NetworkEventHandler for server events; both are built with a reference back to this client.
 * Connect stores the state callback and starts the socket. Service has to be called repeatedly: it
 * drains every received buffer, decodes each one from BSON and routes responses to the protocol
 * and events to the handler. After draining, it compares the socket's ReadyState with the cached
 * state and fires OnStateChanged only when they differ. State changes are therefore reported only
 * from inside Service.
 */
using System.IO;
using Heroes.Common;
using Heroes.Common.Operations;
using log4net;
using System;

namespace Heroes.Client.NetworkClient {
    public class Client {
        private static readonly ILog log = LogManager.GetLogger(typeof (Client));

        private IClientSocket _socketImpl;
        private NetworkProtocol _protocol;
        private NetworkEventHandler _eventHandler;

        /// <summary>
        /// Last state reported to the caller; Service compares it with the socket's ReadyState to
        /// detect a change.
        /// </summary>
        private ClientSocketState _state = ClientSocketState.CLOSED;

        public string ServerAddress { get; set; }

        public IClientSocket Socket {
            get { return _socketImpl; }
        }

        public NetworkProtocol Protocol {
            get { return _protocol; }
        }

        public NetworkEventHandler EventHandler {
            get { return _eventHandler; }
        }

        public ClientSocketState State {
            get { return _state; }
        }

        public string Error {
            get { return _socketImpl.error; }
        }

        public Action<ClientSocketState> OnStateChanged { get; set; }

        public Client(IClientSocket socketImpl) {
            _protocol = new NetworkProtocol(this);
            _eventHandler = new NetworkEventHandler(this);
            _socketImpl = socketImpl;
        }

        public void Connect(Action<ClientSocketState> onStateChanged) {
            OnStateChanged = onStateChanged;

            _socketImpl.Connect();
            // The state is captured right after Connect, so the first Service call reports only a
            // later transition, for example CONNECTING to OPEN.
            _state = Socket.ReadyState;
        }

        public void Dispose() {
            if (_socketImpl != null)
                _socketImpl.Dispose();
        }

        public void Disconnect() {
            // Close is requested only while the socket is open or still connecting; otherwise the
            // call does nothing. _state is not touched here, so the transition surfaces on the
            // next Service call.
            if (_socketImpl.ReadyState == ClientSocketState.OPEN
                || _socketImpl.ReadyState == ClientSocketState.CONNECTING)
                _socketImpl.Close();
        }

        public void Service() {
            while (true) {
                // Recv returns null once no message is queued, which ends the drain loop without
                // blocking.
                byte[] bytes = _socketImpl.Recv();
                if (bytes == null)
                    break;

                // No target type is passed, so the concrete type comes from the type name that
                // BsonHelper.ToBson writes at the root. Objects that are neither a response nor an
                // event are dropped.
                object bsonObj = BsonHelper.FromBson(new MemoryStream(bytes), null);
                if (bsonObj is OperationResponse) {
                    OperationResponse response = (OperationResponse)bsonObj;
                    response.ToLog("");
                    _protocol.OnResponse(response);
                }
                else if (bsonObj is OperationEvent) {
                    OperationEvent evt = (OperationEvent)bsonObj;
                    evt.ToLog("".Yield());
                    // OnEvent returning false means no handler accepted the event; it is only
                    // logged.
                    if (!_eventHandler.OnEvent(evt))
                        Client.log.Error("event not handled");
                }
            }

            // Without a callback, _state is not refreshed either, so a callback set later still
            // sees the pending difference.
            if (OnStateChanged != null && _state != Socket.ReadyState) {
                _state = Socket.ReadyState;
                OnStateChanged(_state);
            }

        }
    }
}

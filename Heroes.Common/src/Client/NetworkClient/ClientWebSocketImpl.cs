/*
 * ClientWebSocketImpl adapts an IWebSocket created by WebSocketFactory to IClientSocket by turning
 * its callbacks into polled state. The open, close, message and error handlers only update fields
 * under a lock on this instance, so they can run on a thread other than the one that polls. Recv
 * hands out one buffered message at a time. The constructor rejects any scheme other than ws or
 * wss, sets CONNECTING and subscribes the handlers; Connect then opens the URL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Heroes.Client.NetworkClient.WebSockets;
using log4net;

namespace Heroes.Client.NetworkClient {
    public class ClientWebSocketImpl : IClientSocket {
        public static readonly ILog log = LogManager.GetLogger(typeof(ClientWebSocketImpl));

        private IWebSocket _socket;
        /// <summary>
        /// Set to CONNECTING by the constructor; only the open and close callbacks change it
        /// afterwards.
        /// </summary>
        private ClientSocketState _state = ClientSocketState.CLOSED;

        private Queue<byte[]> _messages = new Queue<byte[]>();
        private StringBuilder _errorStrings = new StringBuilder();
        /// <summary>
        /// Holds only the latest error text; each error callback overwrites the previous one.
        /// </summary>
        private string _error;

        private Uri _url;

        public ClientWebSocketImpl(Uri url) {
            _url = url;

            String protocol = _url.Scheme;
            if (!protocol.Equals("ws") && !protocol.Equals("wss")) {
                throw new ArgumentException("Unsupported protocol: " + protocol);
            }

            // The state reads CONNECTING from construction onward, even before Connect is called.
            _state = ClientSocketState.CONNECTING;
            _socket = WebSocketFactory.Create();

            _socket.OnOpened += _socket_OnOpened;
            _socket.OnClosed += _socket_OnClosed;
            _socket.OnMessage += _socket_OnMessage;
            _socket.OnError += _socket_OnError;
        }

        private void _socket_OnError(string obj) {
            lock (this) {
                _error = obj;
            }
        }

        private void _socket_OnMessage(byte[] obj) {
            lock (this) {
                // Messages are queued in arrival order and stay queued until Recv takes them.
                _messages.Enqueue(obj);
            }
        }

        private void _socket_OnClosed() {
            lock (this) {
                _state = ClientSocketState.CLOSED;
            }
        }

        private void _socket_OnOpened() {
            lock (this) {
                _state = ClientSocketState.OPEN;
            }
        }

        public void Connect() {
            _socket.Open(_url);
        }

        public ClientSocketState ReadyState {
            get {
                return _state;
            }
        }

        public void Send(byte[] buffer) {
            _socket.Send(buffer);
        }

        public byte[] Recv() {
            lock (this) {
                // An empty queue yields null instead of waiting; Client.Service uses this as the
                // end of its drain loop.
                if (_messages.Count == 0) {
                    return null;
                }
                return _messages.Dequeue();
            }
        }

        public void Close() {
            _socket.Close();
        }

        public void Dispose() {
            _socket.Dispose();
        }

        public string error {
            get {
                lock (this) {
                    return _error;
                }
            }
        }
    }
}

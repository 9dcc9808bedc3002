// Game server stand-in: one client connection. The first request tells the roles apart: code 0
// is the master's sign-in, everything else goes to the game server.
// The connection is the framework's own WebSocket (System.Net.WebSockets): its messages are read
// one after another, each handled before the next is read.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Heroes.Common;
using Heroes.Common.Operations;

namespace Heroes.GameServer
{
    /// <summary>
    /// A message the client sent.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public byte[] RawData { get; set; }
    }

    public class Session
    {
        private readonly GameServer _server;
        private readonly object _sendLock = new object();
        private WebSocket _socket;

        public Session(GameServer server)
        {
            _server = server;
        }

        public Player Player { get; set; }

        /// <summary>
        /// Reads the connection's messages until it closes.
        /// </summary>
        public async Task Run(WebSocket socket)
        {
            _socket = socket;
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;
                    OnMessage(new MessageEventArgs { RawData = message.ToArray() });
                    message.SetLength(0);
                }
                Close();
            }
            catch (Exception)
            {
                // The connection broke off.
            }
            finally
            {
                OnClose();
                socket.Dispose();
            }
        }

        protected virtual void OnMessage(MessageEventArgs e)
        {
            var request = BsonHelper.FromBson(new MemoryStream(e.RawData), null) as OperationRequest;
            if (request != null)
                _server.Handle(this, request);
        }

        protected virtual void OnClose()
        {
            _server.OnClosed(this);
        }

        /// <summary>
        /// Ends the connection: the client is told it is closed.
        /// </summary>
        public void Close()
        {
            lock (_sendLock)
            {
                try
                {
                    if (_socket.State == WebSocketState.Open || _socket.State == WebSocketState.CloseReceived)
                        _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait();
                }
                catch (Exception)
                {
                    _socket.Abort();
                }
            }
        }

        private void Send(byte[] data)
        {
            lock (_sendLock)
            {
                try
                {
                    if (_socket.State == WebSocketState.Open)
                        _socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
                }
                catch (Exception)
                {
                    // The connection is gone: its reading ends and the session closes.
                    _socket.Abort();
                }
            }
        }

        public void SendResponse(int sequenceNumber, object data)
        {
            Send(BsonHelper.ToBson(new OperationResponse
            {
                PacketSequenceNumber = sequenceNumber,
                Data = data != null ? BsonHelper.ToBson(data) : null
            }));
        }

        public void SendError(int sequenceNumber, string message)
        {
            Send(BsonHelper.ToBson(new OperationResponse { PacketSequenceNumber = sequenceNumber, ReturnCode = -1, DebugMessage = message }));
        }

        public void SendEvent(IOperation evt)
        {
            Send(BsonHelper.ToBson(new OperationEvent { OperationCode = (short)evt.Code, Data = BsonHelper.ToBson(evt) }));
        }
    }
}

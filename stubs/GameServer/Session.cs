// Game server stand-in: one client connection. The first request tells the roles apart: code 0
// is the master's sign-in, everything else goes to the game server.
using System.IO;
using Heroes.Common;
using Heroes.Common.Operations;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Heroes.GameServer
{
    public class Session : WebSocketBehavior
    {
        private readonly GameServer _server;

        public Session(GameServer server)
        {
            _server = server;
        }

        public Player Player { get; set; }

        protected override void OnMessage(MessageEventArgs e)
        {
            var request = BsonHelper.FromBson(new MemoryStream(e.RawData), null) as OperationRequest;
            if (request != null)
                _server.Handle(this, request);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            _server.OnClosed(this);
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

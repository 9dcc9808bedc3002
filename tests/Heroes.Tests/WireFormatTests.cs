/*
 * Checks the BSON form of operation requests. An operation is serialized into an
 * OperationRequest's Data, the envelope is serialized in turn, and both are read back with
 * FromBson. The constructor registers types with BsonHelper before any of this runs.
 */
using System.IO;
using System.Text;
using Heroes.Common;
using Heroes.Common.Operations;
using Xunit;

namespace Heroes.Tests
{
    public class WireFormatTests
    {
        public WireFormatTests()
        {
            BsonHelper.RegisterTypes(false);
        }

        [Fact]
        public void AnOperationRequestCarriesItsOperationThroughBson()
        {
            // As NetworkProtocol.SendBsonOperation builds the envelope.
            var op = new ChangePlayerNameRequest { Name = "Hero" };
            // The operation code is the operation's Code cast to short. For
            // ChangePlayerNameRequest the test expects 61.
            var req = new OperationRequest { OperationCode = (short)op.Code, Data = BsonHelper.ToBson(op), TimeStamp = 77, PacketSequenceNumber = 1 };
            byte[] wire = BsonHelper.ToBson(req);

            // FromBson is given null rather than a target type, so it relies on the $type written
            // into the bytes to restore the concrete class.
            Assert.Contains("$type", Encoding.UTF8.GetString(wire));
            var received = (OperationRequest)BsonHelper.FromBson(new MemoryStream(wire), null);
            Assert.Equal(61, received.OperationCode);
            Assert.Equal(77, received.TimeStamp);
            var payload = Assert.IsType<ChangePlayerNameRequest>(BsonHelper.FromBson(new MemoryStream(received.Data), null));
            Assert.Equal("Hero", payload.Name);
        }

        [Fact]
        public void OnlyJsonPropertiesAndNoDefaultsGoOnTheWire()
        {
            var req = new OperationRequest { OperationCode = 5 };
            string json = Encoding.UTF8.GetString(BsonHelper.ToBson(req));
            Assert.Contains("OperationCode", json);
            // TimeStamp stays at its default of 0, so it must be left out of the output.
            Assert.DoesNotContain("TimeStamp", json);
        }
    }
}

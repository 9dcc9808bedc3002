/*
 * Request message with no payload; its Code alone identifies it.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class SubscribeGamblingGameRequest : IOperation
    {
        public int Code { get { return 171; } }
    }
}

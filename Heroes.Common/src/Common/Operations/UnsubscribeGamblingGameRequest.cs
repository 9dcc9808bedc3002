/*
 * Request message without fields; the counterpart of SubscribeGamblingGameRequest.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class UnsubscribeGamblingGameRequest : IOperation
    {
        public int Code { get { return 172; } }
    }
}

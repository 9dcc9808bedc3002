/*
 * Request message that accepts or rejects the join request with RequestId, as set by Accept.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class ReplyJoinRequest : IOperation
    {
    	public int Code { get { return 110; } }

        [JsonProperty]
        public bool Accept { get; set; }
        [JsonProperty]
        public long RequestId { get; set; }
    }
}

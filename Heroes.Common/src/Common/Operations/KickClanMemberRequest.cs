/*
 * Request message that names the user to remove from the clan.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class KickClanMemberRequest : IOperation
    {
    	public int Code {get{return 105;}}
    	
        [JsonProperty]
        public long UserId { get; set; }
    }
}

/*
 * Request message to join the clan with ClanId and send a message; ClanIsFullException is declared
 * next to it as a TempErrorException.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
	public class ClanIsFullException : TempErrorException {}


    public class JoinClanRequest : IOperation
    {
    	public int Code {get{return 103;}}
    	
    	[JsonProperty]
        public long ClanId { get; set; }
        [JsonProperty]
        public string Message { get; set; }
	}
}

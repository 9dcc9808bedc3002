/*
 * Request message to search for clans; it carries both a name and a clan id.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class FindClanRequest : IOperation
    {
    	public int Code {get{return 102;}}
    	
	    [JsonProperty]
	    public string Name { get; set; }
	    
	    [JsonProperty]
	    public long Id { get; set; }
	}
}

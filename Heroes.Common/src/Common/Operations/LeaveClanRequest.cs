/*
 * Request message with no payload; only its Code tells it apart.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class LeaveClanRequest : IOperation
    {
    	public int Code {get{return 104;}}
    }
}

/*
 * Request message for units that carries only a public Text field.
 */
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class RequestUnits : IOperation
	{
		public int Code {get{return 107;}}
        
		[JsonProperty]
		public string Text;
	}
}

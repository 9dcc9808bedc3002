/*
 * Request message that carries only the id of the task to apply.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
	public class ApplyTaskRequest : IOperation
	{
		public int Code{get{return 6;}}

		[JsonProperty]
		public uint TaskId { get; set; }
	}
}

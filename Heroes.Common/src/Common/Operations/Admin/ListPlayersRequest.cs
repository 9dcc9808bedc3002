/*
 * Admin operation with code 1001; RequestType says whether RequestString is read as a name or as
 * an id.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations.Admin
{
	public class ListPlayersRequest : IOperation
	{
		public enum RequestStringType
		{
			Name = 0,
			Id = 1
		}

		public int Code
		{
			get { return 1001; }
		}

		[JsonProperty]
		public string RequestString { get; set; }

		[JsonProperty]
		public RequestStringType RequestType { get; set; }
	}
}

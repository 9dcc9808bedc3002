/*
 * Request message to create a clan with the given settings; it also declares a nested exception
 * type derived from TempErrorException.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;


namespace Heroes.Common.Operations
{
	public class CreateClanRequest : IOperation
	{
		public int Code { get { return 101; } }
		
		[JsonProperty]
		public ClanSettings Settings { get; set; }

		public class NameAlreadyExistException : TempErrorException {}
	}
}

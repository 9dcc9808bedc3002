/*
 * Operation with code 61 that sends a new name; it declares a TempErrorException subclass for a
 * name that already exists.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
	public class ChangePlayerNameRequest : IOperation
	{
		public class NameAlreadyExistException : TempErrorException
		{

		}

		public int Code
		{
			get { return 61; }
		}

		[JsonProperty]
		public string Name;
	}
}

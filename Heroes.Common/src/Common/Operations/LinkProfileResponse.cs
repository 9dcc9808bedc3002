/*
 * Reply telling whether linking succeeded or needs a profile switch.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
	public class LinkProfileResponse
	{
		public enum Result
		{
			SUCCESS,
			NEED_PROFILE_SWITCH
		}

		[JsonProperty]
		public Result LinkResult { get; set; }
	}
}

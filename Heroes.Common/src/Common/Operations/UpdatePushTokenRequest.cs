/*
 * Operation with code 36 that sends a push token together with the profile's push notification
 * settings dictionary.
 */
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
	public class UpdatePushTokenRequest : IOperation
	{
		public int Code
		{
			get { return 36; }
		}

		[JsonProperty]
		public string PushToken { get; set; }

		[JsonProperty]
		public PrivateProfile.PushNotificationSettingsDict PushSettings { get; set; }
	}
}

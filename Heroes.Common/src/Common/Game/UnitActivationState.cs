/*
 * Json-serialized record pairing a unit type name with the time its activation expires.
 */
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using System;

namespace Heroes.Common.Game
{
	public class UnitActivationState
	{
		[JsonProperty("unitType")]
		public String UnitType { get; set; }

		[JsonProperty("expirationTime")]
		public Time ExpirationTime { get; set; }
	}
}

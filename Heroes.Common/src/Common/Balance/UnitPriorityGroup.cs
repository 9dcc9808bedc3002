/*
 * Target-group entry matching units by UnitType or by Type string.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
	public class UnitPriorityGroup
	{
		[JsonProperty("unitType")]
		public UnitType UnitType { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }
	}
}

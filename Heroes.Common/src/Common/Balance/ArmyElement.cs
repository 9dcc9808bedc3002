using Newtonsoft.Json;


namespace Heroes.Common.Balance
{
	/// <summary>
	/// entity element (unit index and its count)
	/// </summary>
	public struct ArmyElement
	{
		/// <summary>
		/// unit textual id
		/// </summary>
		[JsonProperty("item")]
		public string ItemEdid;

		/// <summary>
		/// units count
		/// </summary>
		[JsonProperty("count")]
		public int Count;

		/// <summary>
		/// army slot id
		/// </summary>
		[JsonProperty("slotId")]
		public int SlotId;
	}
}

using Newtonsoft.Json;

namespace Heroes.Common.Game.Map
{
	/// <summary>
	/// One army cell: an item and how many of it. Count 0 is an empty cell.
	/// </summary>
	public struct BuildQueueElem
	{
		[JsonProperty("item")]
		public Item Item;

		[JsonProperty("count")]
		public int Count;
	}
}

/*
 * Json-serialized chat state holding the id of the last message read.
 */
using System;
using Newtonsoft.Json;

namespace Heroes.Common.Game
{
	public class ChatState
	{
		[JsonProperty("lastMessageReadId")]
		public Int64 LastMessageReadId { get; set; }
	}
}

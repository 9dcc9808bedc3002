/*
 * Maps a JSON object whose "bundles" entry is keyed by string, each value giving a crc and a
 * version.
 */
using Newtonsoft.Json;
using System.Collections.Generic; 

namespace Heroes.Common {
	public class BundleDesc {
		[JsonProperty("crc")]
		public uint Crc { get; set; }

		[JsonProperty("version")]
		public int Version { get; set; }
	}

	public class BundlesConfig {
		[JsonProperty("bundles")]
		public Dictionary<string, BundleDesc> BundleDescs { get; set; }
	}
}

/*
 * Newtonsoft.Json maps the client manifest: master server address strings, asset bundle entries
 * keyed by string each with a hash, and a minimum client version string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class Manifest
{
    [JsonArray]
    public class AssetBundlesDict : Dictionary<string, AssetBundle> { }

    [JsonProperty("masterServerAddresses")]
    public List<string> MasterServerAddresses;

    [JsonProperty("assetBundles")]
    public AssetBundlesDict AssetBundles { get; set; }

    [JsonProperty("minClientVersion")]
    public string MinClientVersion { get; set; }

    public class AssetBundle
    {
        [JsonProperty]
        public string Hash;
    }
}

/*
 * JSON-bound server list keyed by string, where each entry holds master, admin and primary and
 * secondary content addresses.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class NetworkServer
{
  [JsonProperty] public List<string> MasterAddresses;
  [JsonProperty] public string AdminAddress;
  [JsonProperty] public List<string> PrimaryContentAddresses;
  [JsonProperty] public List<string> SecondaryContentAddresses;
}

public class NetworkServerListAssetData
{
  [JsonProperty] public Dictionary<string, NetworkServer> Servers;
}

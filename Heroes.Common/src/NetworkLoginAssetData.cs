/*
 * JSON-bound login settings: a login id, a server type and a downloader flag.
 */
using Newtonsoft.Json;

public class NetworkLoginAssetData
{
  [JsonProperty] public string LoginId { get; set; }
  [JsonProperty] public string ServerType { get; set; }
  [JsonProperty] public bool DownloaderEnabled { get; set; }
}

using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Changes the settings of the player's clan; the server answers with a ClanDataEvent.
    /// </summary>
    public class ChangeClanSettingsRequest : IOperation
    {
        public int Code { get { return 109; } }

        [JsonProperty]
        public ClanSettings Settings { get; set; }
    }
}

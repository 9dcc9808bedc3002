/*
 * Request 72 asks for the top clans, and the response returns them as a list of ClanInfo.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Heroes.Common.Operations
{
    public class GetTopClansRequest : IOperation
    {
        public int Code
        {
            get { return 72; }
        }
    }

    public class GetTopClansResponse
    {
        [JsonProperty]
        public List<ClanInfo> Data { get; set; }
    }
}

using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Gives a member of the player's clan another role; the server answers with a ClanDataEvent.
    /// </summary>
    public class ChangeClanMemberRoleRequest : IOperation
    {
        public int Code { get { return 106; } }

        [JsonProperty]
        public long UserId { get; set; }
        [JsonProperty]
        public ClanRole Role { get; set; }
    }
}

/*
 * Sets the profile's defence notification counter to zero, whatever it held before, and returns
 * Ok.
 */
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{	
    public class ResetDefenceNotificationRequest : ISharedOperation
    {
        public int Code { get { return 25; } }

        [JsonProperty]
        public int Id { get; set; }

        public OperationResult Execute (IGameContext context)
        {
            context.GetPrivateProfile().Counters.NotifyDefenceCount = 0;
            return new OperationResult {Code = ErrorCode.Ok};
        }
    }
}

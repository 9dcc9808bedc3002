/*
 * Execute returns Ok without reading or changing the context; level-downs charged at the reset
 * price are handled in SkillLevelUpRequest.
 */
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class ResetSkillsRequest : ISharedOperation
    {
        public int Code { get { return 46; } }

        public OperationResult Execute(IGameContext context)
        {
            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

/*
 * Finds the mine object with the given network id and exits its battle sequence. An object without
 * a BattleSequenceComponent is left alone, and Ok is returned either way.
 */
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class ExitFromBattleRequest : ISharedOperation
    {
        public int Code { get { return 20; } }

        [JsonProperty]
        public NetworkId Id { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            var mineObject = MapOperationHelper.GetMineObject(context, Id);

            var armesequence = mineObject.GetComponent<BattleSequenceComponent>();
            armesequence?.ExitFromSequence();
            return new OperationResult {Code = ErrorCode.Ok};
        }
    }
}

/*
 * Restores the army of a mine object's battle sequence at the common restore price; an object
 * without a battle sequence returns Ok and is not charged.
 */
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using System;

namespace Heroes.Common.Operations
{
    public class RestoreArmyRequest : ISharedOperation
    {
        public int Code { get { return 19; } }

        [JsonProperty]
        public NetworkId Id { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            var mineObject = MapOperationHelper.GetMineObject(context, Id);

            var armesequence = mineObject.GetComponent<BattleSequenceComponent>();
            if (armesequence != null)
            {
                // Payment comes before RestoreArmy, so a failed Spend throws and the sequence is
                // left unrestored.
                if (!context.GetPrivateProfile().Spend("pveRestore", Balance.Balance.CommonBalance.RestoreArmyPrice))
                {
                    throw new Exception("not enough resources to restore army");
                }
                armesequence.RestoreArmy();
            }
            return new OperationResult {Code = ErrorCode.Ok};
        }
    }
}

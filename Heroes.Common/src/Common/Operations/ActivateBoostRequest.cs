/*
 * Activates the boost on a player-owned map object. It first checks that the object has a
 * BoostComponent, that its balance data has a non-zero boost multiplier, and that the home town
 * hall meets the boost's minimum level, then pays the boost price from the private profile.
 */
using System;
using Newtonsoft.Json;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Activates boost component on map object 
    /// </summary>
    public class ActivateBoostRequest : ISharedOperation
    {
        public int Code { get { return (int)OperationCode.ActivateBoost; } }

        [JsonProperty]
        public NetworkId Id { get; set; }
        [JsonProperty]
        public ItemStorage Amount { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            var obj = MapOperationHelper.GetMineObject(context, Id);
            var boost = obj.GetComponent<BoostComponent>();
            if(boost == null)
                throw new Exception("can't find component in object");
            var balance = obj.GetComponent<TypeLevelComponent>().BalanceData;
            if (balance.BoostMultiplier == 0)
                throw new Exception("there is no boost multiplier in balance");

            var townHallData = context.GetPrivateProfile().MapManager.HomeTown.GetComponent<TypeLevelComponent>();
            if (townHallData.BalanceData.Level < balance.BoostMinThLevel)
                throw new Exception("boost th level restriction violation");

            // Spending is the last check, and ActivateBoost runs only after the price has been
            // paid, so any failed check leaves both resources and the boost untouched.
            if(!context.GetPrivateProfile().Spend("bstr", balance.BoostPrice))
                throw new Exception("not enough resources to boost resources production");
            boost.ActivateBoost();
            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

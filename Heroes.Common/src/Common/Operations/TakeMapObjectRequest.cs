/*
 * Lets the player take a map object by its identifier. An object with a GlobalOwnerComponent is
 * freed at once by removing that component. Any other object must not already be the player's,
 * must not be a zone, and must sit in a zone the player owns if it sits in one. It must also hold
 * a predefined army, which the raid army then fights.
 */
using System;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Heroes.Common.Balance;

namespace Heroes.Common.Operations
{
    public class TakeMapObjectRequest : ISharedOperation
    {
        public int Code
        {
            get { return 0xb; }
        }

        [JsonProperty]
        public NetworkId Id { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            // Find target object
            OwnerComponent ownerComponent;
            PrivateProfile profile = context.GetPrivateProfile();
            profile.MapManager.NetManagerIndex.FindComponent<OwnerComponent>(Id, out ownerComponent);
            if (ownerComponent == null)
            {
                throw new Exception("can't find net object");
            }

            GlobalOwnerComponent globalOwner = ownerComponent.NetObject.GetComponent<GlobalOwnerComponent>();
            // This branch returns before the ownership, zone and army checks and starts no battle.
            if (globalOwner != null)
            {
                ownerComponent.NetObject.RemoveComponent(globalOwner);
                return new OperationResult() { Code = ErrorCode.Ok };
            }

            // Is it already mine?
            if (ownerComponent.IsMine)
            {
                throw new Exception("map object already belongs to player");
            }

            // Is it a zone? can't take it
            if (ownerComponent.NetObject.GetComponent<Game.Map.Zone>() != null)
            {
                throw new Exception("can't take zone");
            }

            // If object is a building, is there anybody who owns it's zone?
            if (ownerComponent.Zone != null && !ownerComponent.Zone.Owner.IsMine)
            {
                throw new Exception("the map object zone is not belongs to player");
            }            

            // Is there any units to take?
            PredefinedArmyComponent army = ownerComponent.NetObject.GetComponent<PredefinedArmyComponent>();
            if (army == null)
            {
                throw new Exception("army is null");
            }

            // The raid army fights the object's army; a win takes the object.
            IArmy raid = profile.GetArmyComponent<RaidArmyComponent>();
            // The squad is generated from the object's army for this battle, and both loot
            // storages are empty.
            context.StartPveBattle(-1, army.Army.GetId(), raid, army.Army.GenerateSquad(), new ItemStorage(), new ItemStorage(), 0,
                results =>
                {
                    // Losses apply to the raid army whether or not it won; only a win by the
                    // attacker calls Take.
                    ArmyHelper.ApplyLosses(profile, raid, results.Attacker.ArmyAfter);
                    if (results.WinnerPlayerId == results.Attacker.PlayerId)
                        ownerComponent.Take();
                });

            return new OperationResult() { Code = ErrorCode.Ok };
        }
    }
}

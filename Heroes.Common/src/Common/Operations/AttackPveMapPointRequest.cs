/*
 * Checks that a zone and one of its PvE map points can be attacked, then starts a PvE battle of
 * the raid army against the army in the point's balance data. The results arrive later through a
 * callback. It applies the raid army's losses and marks the point complete on a win. For the final
 * point of map 0 it also clears the raid army and resets the hero while keeping the experience
 * gained. BattleFinishedEvent is raised last, so subscribers see the profile already updated.
 */
using System;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class AttackPveMapPointRequest : ISharedOperation
    {
        public event Action<BattleResults> BattleFinishedEvent;

        public int Code
        {
            get { return 26; }
        }

        [JsonProperty]
        public NetworkId ZoneId { get; set; }

        [JsonProperty]
        public int PointId { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            Zone zone = null;
            // An unknown zone id, an unavailable zone or a point in any state other than Available
            // throws before the profile is changed.
            if (!context.GetPrivateProfile().MapManager.NetManagerIndex.FindComponent(ZoneId, out zone))
            {
                throw new Exception("wrong zone id");
            }

            if (!zone.IsZoneAvailable())
            {
                throw new Exception("zone is not available");
            }

            var pveMapState = context.GetPrivateProfile().PveMapsStates.GetPveMapState(zone.BalanceData.MapId);
            if (pveMapState.GetPointState(PointId) != PointState.Available)
            {
                throw new Exception("point state is not available");
            }

            var pointBalance = pveMapState.GetPointBalance(PointId);

            // Read before the battle so the callback can work out how much experience the battle
            // gave.
            var expBeforeBattle = context.GetPrivateProfile().Hero.Exp;

            context.StartPveBattle(zone.BalanceData.MapId, PointId,
                context.GetPrivateProfile().GetArmyComponent<RaidArmyComponent>(),
                new ArmySquad(pointBalance.Army), new ItemStorage(), pointBalance.Reward, pointBalance.Exp,
                results =>
                {
                    // Losses are applied on both wins and losses, before the winner is checked.
                    ArmyHelper.ApplyLosses(context.GetPrivateProfile(),
                        context.GetPrivateProfile().GetArmyComponent<RaidArmyComponent>(), results.Attacker.ArmyAfter);

                    if (results.WinnerPlayerId == results.Attacker.PlayerId)
                    {
                        pveMapState.CompletePoint(PointId);
                        // Only the final point of the map with id 0 clears the raid army and
                        // resets the hero.
                        if (pointBalance.IsFinal && zone.BalanceData.MapId == 0)
                        {
                            context.GetPrivateProfile().GetArmyComponent<RaidArmyComponent>().ArmyContainer =
                                new ArmySquad();
                            var expAfterBatle = context.GetPrivateProfile().Hero.Exp;
                            context.GetPrivateProfile().ResetHero();
                            // Passes the battle's gain minus the experience the hero has after the
                            // reset; for example, 100 before, 150 after and 0 after the reset
                            // gives AddExp(50).
                            context.GetPrivateProfile().AddExp(expAfterBatle-expBeforeBattle-context.GetPrivateProfile().Hero.Exp);
                        }
                    }
                    if (BattleFinishedEvent != null)
                    {
                        BattleFinishedEvent(results);
                    }
                });

            return new OperationResult {Code = ErrorCode.Ok};
        }
    }
}

/*
 * Handles enemy raids: finding an opponent, cancelling the search, scouting and starting the raid
 * battle. The context's EnemyRaidSearchAttempts links find and cancel, because only the first
 * search after a reset is charged. Starting the battle ends the player's shield at the current
 * time. It also saves the profile when a system context is attached and forwards battle results to
 * BattleFinishedEvent.
 */
using System;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Battle.BattleType;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Map;

namespace Heroes.Common.Operations
{
    public class CancelEnemyRaidRequest : IOperation
    {
        public OperationResult Execute(IGameContext context)
        {
            // Resetting to 0 makes the next FindEnemyRaidRequest charge the search price again.
            context.EnemyRaidSearchAttempts = 0;
            return new OperationResult { Code = ErrorCode.Ok };
        }

        public int Code
        {
            get { return 51; }
        }
    }

    public class ScoutRequest : IOperation
    {
        public int Code
        {
            get { return 54; }
        }
    }


    public class FindEnemyRaidRequest : IOperation
    {
        public class PlayerHasShieldException : TempErrorException
        {
            public PlayerHasShieldException() { }
        }        

        [JsonProperty]
        public long RevengeId;

        public OperationResult Execute(IGameContext context)
        {
            // RevengeId 0 means an ordinary search; a revenge search neither pays nor counts as an
            // attempt.
            if (RevengeId == 0)
            {
                // Spend is reached only when attempts is 0. For example, the first search pays and
                // sets attempts to 1, later searches are free, and a cancel returns the count to
                // 0.
                if (context.EnemyRaidSearchAttempts == 0 && !context.GetPrivateProfile().Spend("frd", Balance.Balance.CommonBalance.GetEnemySearchPrice(context.GetPrivateProfile())))
                {
                    throw new Exception("not enough money to find enemy");
                }
                ++context.EnemyRaidSearchAttempts;
            }
            return new OperationResult { Code = ErrorCode.Ok };
        }

        public int Code
        {
            get { return 50; }
        }
    }

    public class FindEnemyRaidResponse
    {
        [JsonProperty]
        public ItemStorage GrabbableLoot { get; set; }
        [JsonProperty]
        public ItemStorage RewardLoot { get; set; }
        [JsonProperty]
        public RatingValueVariants RatingValueVariants { get; set; }

        [JsonProperty]
        public ArmyReserve ArmyOverview { get; set; }
        [JsonProperty]
        public int SpellPower { get; set; }
        [JsonProperty]
        public long UserId { get; set; }
        [JsonProperty]
        public bool IsRevenge { get; set; }
        [JsonProperty]
        public bool IsScouted { get; set; }
    }

    public class StartEnemyRaidBattleRequest : ISharedOperation
    {
        public int Code
        {
            get { return 52; }
        }

        public OperationResult Execute(IGameContext context)
        {            
            Game.PrivateProfile privProfile = context.GetPrivateProfile();
            Time curTime = context.GetPrivateProfile().CurrentThinkTime;
            // The shield deactivation time is set to now, in seconds, before the profile is saved,
            // so the stored profile already shows no shield.
            privProfile.ShieldDeactivationTime = curTime.Seconds;

            if (context.GetPrivateProfile().SystemContext != null)
            {
                context.GetPrivateProfile().SystemContext.UpdateDynamicProfileInDatabase();
            }
            context.StartBattle(context.GetPrivateProfile().GetArmyComponent<RaidArmyComponent>(), results =>
            {
                // Checked when the results arrive, so only handlers attached by then receive them.
                if (BattleFinishedEvent != null)
                {
                    BattleFinishedEvent(results);
                }
            });
            return new OperationResult { Code = ErrorCode.Ok };
        }

        public event Action<BattleResults> BattleFinishedEvent;
    }
}

/*
 * Declares the online and training battle messages with codes 130 to 135. They cover starting or
 * stopping a search, accepting a found enemy, a bet setting, and server events on availability and
 * search state. Only SetOnlineBattlesBetRequest runs logic: it changes the profile's bet tier
 * after checking the arena and the highest tier the balance allows.
 */
using System;
using Newtonsoft.Json;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Balance;
using Heroes.Common.Game;

namespace Heroes.Common.Operations
{
    public class SearchOnlineBattleRequest : IOperation
    {
        public enum SearchMode
        {
            OnlineBattle,
            TrainingWait,
            TrainingSearch,
        }
        public int Code
        {
            get { return 130; }
        }

        [JsonProperty]
        public SearchMode Mode { get; set; }
        [JsonProperty]
        public long TrainingEnemyId { get; set; }       
    }

    public class StopSearchOnlineBattleRequest : IOperation
    {
        public int Code
        {
            get { return 131; }
        }
    }

    public class SetOnlineBattlesBetRequest : ISharedOperation
    {
        public int Code
        {
            get { return 134; }
        }

        [JsonProperty]
        public int BetTier { get; set; }

        public OperationResult Execute(IGameContext context)
        {
            // Called for its check on the player's arena object; the returned object is discarded.
            MapOperationHelper.GetMineObject(context, context.GetPrivateProfile().MapManager.Arena.NetId);

            int max = Balance.Balance.MapObjectsCommonBalance.GetOnlinePvpBetMaxAvailable(context.GetPrivateProfile());
            // Example: with a maximum of 2, tier 3 throws and tier 2 is stored. Only the upper
            // bound is checked here.
            if (BetTier > max)
            {
                throw new Exception("bet is not available");
            }

            context.GetPrivateProfile().OnlineBattlesBetTier = BetTier;

            return new OperationResult()
            {
                Code = ErrorCode.Ok
            };
        }
    }

    public class AcceptEnemyRequest : IOperation
    {
        public int Code
        {
            get { return 132; }
        }

        [JsonProperty]
        public bool Accept { get; set; }
    }

    public class OnlineBattleAvailabilityEvent : IOperation
    {
        public int Code
        {
            get { return 135; }
        }

        [JsonProperty]
        public int PlayersCount { get; set; }
    }

    public class OnlineBattleStateEvent : IOperation
    {
        public int Code
        {
            get { return 133; }
        }
        /// <summary>
        /// This is the state reported in OnlineBattleStateEvent; Data alongside it gives the enemy,
        /// the bet and the rating variants.
        /// </summary>
        public enum enState
        {
            SearchingForEnemy,
            EnemyFound,
            BattleApproved,
            Error,
        }
        [JsonProperty]
        public enState State { get; set; }        
        [JsonProperty]
        public OnlineBattleData Data { get; set; }        
    }

    public class OnlineBattleData
    {
        [JsonProperty]
        public long EnemyId { get; set; }
        [JsonProperty]
        public OnlinePvpBet Bet { get; set; }
        [JsonProperty]
        public RatingValueVariants RatingValueVariants { get; set; }
    }
}

/*
 * Adapts raid difficulty for a player. Balance defines a list of complexity values for each depth.
 * The manager counts battles fought at each level of the current depth and hands out levels that
 * have not yet reached BattlesCount. Once every level is full, the win ratio moves the depth one
 * step up or down and the counts restart. Update resets counts when balance changes or the reset
 * interval passes, and OnLogin lowers depth after a period. Initialize must supply the profile
 * before any method that reads think time.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using MathLib;
using log4net;

namespace Heroes.Common.Game
{
    public class EnemyRaidManager
    {
        private PrivateProfile _privateProfile;

        [JsonProperty("currentDepth")]
        public int CurrentDepth { get; private set; }

        [JsonProperty("raidCountByCurrentDepth")]
        public List<int> RaidCountByCurrentDepth { get; private set; }

        [JsonProperty("winCount")]
        public int WinCount { get; set; }

        [JsonProperty("depthNextChangeTime")]
        public Time DepthNextChangeTime { get; private set; }

        [JsonProperty("raidCountLastResetTime")]
        public Time RaidCountLastResetTime { get; private set; }

        public void Initialize(PrivateProfile privateProfile)
        {
            _privateProfile = privateProfile;
        }

        /// <summary>
        /// level must be a valid index into the counts. Example: 3 levels with BattlesCount 2
        /// finish after 6 battles. With WinPercentToLevelUp 0.8, 5 or more wins raise depth. With
        /// WinPercentToLevelDown 0.3, 1 or fewer wins lower it. Anything in between keeps depth but
        /// still resets the counts.
        /// </summary>
        public void AddBattle(int level, bool win)
        {
            RaidCountByCurrentDepth[level]++;
            if (win)
                ++WinCount;

            if (RaidCountByCurrentDepth.Count(x => x < Balance.Balance.CommonBalance.RaidComplexity.BattlesCount) == 0)
            {
                if (WinCount >= RaidCountByCurrentDepth.Sum() * Balance.Balance.CommonBalance.RaidComplexity.WinPercentToLevelUp)
                {
                    CurrentDepth = Math.Clamp(CurrentDepth + 1, 0, Balance.Balance.CommonBalance.RaidComplexity.Levels.Count - 1);
                }
                else if (WinCount <= RaidCountByCurrentDepth.Sum() * Balance.Balance.CommonBalance.RaidComplexity.WinPercentToLevelDown)
                {
                    CurrentDepth = Math.Clamp(CurrentDepth - 1, 0, Balance.Balance.CommonBalance.RaidComplexity.Levels.Count - 1);
                }
                ResetRaidCount();
            }
        }

        /// <summary>
        /// Collects the levels still below BattlesCount and picks one through Random.Global. If
        /// none remain, the counts are reset and -1 is returned, which GetComplexityByLevel maps to
        /// zero complexity.
        /// </summary>
        public int GetNextComplexityLevel()
        {
            List<int> availableComplexities = new List<int>();
            for (int i = 0; i < RaidCountByCurrentDepth.Count; ++i)
            {
                if (RaidCountByCurrentDepth[i] < Balance.Balance.CommonBalance.RaidComplexity.BattlesCount)
                {
                    availableComplexities.Add(i);
                }
            }

            if (availableComplexities.Count == 0)
            {
                log.Error("there is no available complexities, resetting it");
                ResetRaidCount();
                return -1;
            }

            return availableComplexities[Random.Global.Next(availableComplexities.Count)];
        }

        public List<decimal> GetComplexityLevels()
        {
            return Balance.Balance.CommonBalance.RaidComplexity.Levels[CurrentDepth];
        }

        public decimal GetComplexityByLevel(int level)
        {
            if (level < 0)
                return decimal.Zero;
            return Balance.Balance.CommonBalance.RaidComplexity.Levels[CurrentDepth][level];
        }

        public void Update()
        {
            // A missing count list, or a depth past the end of the balance table, restarts at
            // depth 0 with fresh counts.
            if (RaidCountByCurrentDepth == null || CurrentDepth >= Balance.Balance.CommonBalance.RaidComplexity.Levels.Count)
            {
                CurrentDepth = 0;
                ResetRaidCount();
                return;
            }

            // Counts are rebuilt when their length no longer matches the level count for this
            // depth, or when RaidCountResetInterval has passed since the last reset.
            if (RaidCountByCurrentDepth.Count != Balance.Balance.CommonBalance.RaidComplexity.Levels[CurrentDepth].Count ||
                RaidCountLastResetTime + (Balance.Balance.CommonBalance.RaidComplexity.RaidCountResetInterval).ToNetTime() <= _privateProfile.CurrentThinkTime)
            {
                ResetRaidCount();
            }
        }

        /// <summary>
        /// Each login pushes the next decay time forward by DepthDecrementInterval. Depth therefore
        /// drops a step only when a login comes after that deadline, with DepthDecrementMinimum
        /// passed as the lower bound.
        /// </summary>
        public void OnLogin()
        {
            if (DepthNextChangeTime <= _privateProfile.CurrentThinkTime)
            {
                DecrementDepth(Balance.Balance.CommonBalance.RaidComplexity.DepthDecrementMinimum);
            }
            DepthNextChangeTime = _privateProfile.CurrentThinkTime + Balance.Balance.CommonBalance.RaidComplexity.DepthDecrementInterval.ToNetTime();
        }

        /// <summary>
        /// A depth change also restarts the per-level counts, since they belong to the previous
        /// depth's level list.
        /// </summary>
        public void DecrementDepth(int minDepth = 0)
        {
            CurrentDepth = Math.Clamp(CurrentDepth - 1, minDepth, Balance.Balance.CommonBalance.RaidComplexity.Levels.Count - 1);
            ResetRaidCount();
        }

        /// <summary>
        /// Builds one zero count per level of the current depth. CurrentDepth must index the
        /// balance table.
        /// </summary>
        public void ResetRaidCount()
        {
            WinCount = 0;
            RaidCountLastResetTime = _privateProfile.CurrentThinkTime;
            RaidCountByCurrentDepth = new List<int>();
            for (int i = 0; i < Balance.Balance.CommonBalance.RaidComplexity.Levels[CurrentDepth].Count; ++i)
            {
                RaidCountByCurrentDepth.Add(0);
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(EnemyRaidManager));
    }
}

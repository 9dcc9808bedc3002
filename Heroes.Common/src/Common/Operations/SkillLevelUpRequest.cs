/*
 * Applies a batch of skill level changes keyed by skill balance id: a negative value lowers a
 * skill by that many levels, and a positive value raises it. If any value is negative, the whole
 * batch costs the reset price once, spent before any change. All level-downs run before any
 * level-up, so raises are checked against the state left by the level-downs. Afterwards both kinds
 * of skill points and the level of every skill in the balance are logged as statistics.
 */
using System;
using Heroes.Common.Game;
using Heroes.Common.Balance.Skills;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Heroes.Common.Operations
{
    public class SkillLevelUpRequest : ISharedOperation
    {
        [JsonArray]
        public class MyDict : Dictionary<int, int>
        {
            
        }
        public int Code { get { return 45; } }

        [JsonProperty]
        public MyDict Ids { get; set; }

        /// <summary>
        /// Returns the reset price once if any count is negative, however many there are; otherwise
        /// it returns a new ItemStorage, which Execute skips through IsZero.
        /// </summary>
        public ItemStorage GetLevelUpPrice()
        {
            foreach (var kv in Ids)
            {
                if (kv.Value < 0)
                {
                    return Balance.Balance.CommonBalance.ResetSkillsPrice;
                }
            }
            return new ItemStorage();
        }

        public OperationResult Execute(IGameContext context)
        {
            var profile = context.GetPrivateProfile();
            var levelUpPrice = GetLevelUpPrice();
            if (!levelUpPrice.IsZero())
            {
                if (!profile.Spend("skr", levelUpPrice))
                {
                    throw new Exception("not enough money to reset skills");
                }
            }
            foreach (var kv in Ids)
            {
                if (kv.Value < 0)
                {
                    var data = Balance.Balance.SkillBalance.GetData(kv.Key);
                    for (int i = 0; i < Math.Abs(kv.Value); ++i)
                    {
                        var levelBefore = profile.Hero.GetSkillLevel(data);
                        data.DoLevelDown(profile.Hero);
                        // Stops early when a level-down leaves the level unchanged, so a count of
                        // -5 ends as soon as DoLevelDown stops changing the level.
                        if (Equals(levelBefore, profile.Hero.GetSkillLevel(data)))
                        {
                            break;
                        }
                    }
                }
            }
            foreach (var kv in Ids)
            {
                if (kv.Value > 0)
                {
                    for (int i = 0; i < Math.Abs(kv.Value); ++i)
                    {
                        var data = Balance.Balance.SkillBalance.GetData(kv.Key);
                        // A level-up that fails either check throws midway; by then all
                        // level-downs and earlier level-ups in the batch are applied and the price
                        // is spent.
                        if (!data.IsEnoughSkillPointsToLevelUp(profile.Hero))
                        {
                            throw new Exception("not enough skill points");
                        }
                        if (!data.CanBeLeveledUp(profile.Hero))
                        {
                            throw new Exception("skill cann't be leveled up");
                        }
                        data.DoLevelUp(profile.Hero);
                    }
                }
            }

            var s = new StatisticsBuilder("hch")
                .Append("cpt", profile.Hero.GetSkillPoints(SkillType.Capacity))
                .Append("spt", profile.Hero.GetSkillPoints(SkillType.Secondary));
            foreach (var skill in Balance.Balance.SkillBalance.Data)
            {
                var level = profile.Hero.GetSkillLevel(skill);
                s.Append("hs_" + skill.GetId(), level.ToString());
            }
            profile.LogStatistics(s, false);
            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

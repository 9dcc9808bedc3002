/*
 * Holds JSON-mapped balance types for leagues, online rating tables, economics conversions, text
 * limits, raid difficulty, tutorial raid armies and loot. The few methods turn a score or hero
 * level into a league index or table id, and convert time or resources into premium currency. They
 * do this by linear interpolation over ordered key/value tables.
 */
using System;
using Heroes.Common.Game;
using System.Collections.Generic;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Heroes.Common.Balance
{
    public class Reward
    {
        /// <summary>
        /// The JSON key here is capitalized "Items", unlike the camelCase keys used elsewhere in
        /// this file.
        /// </summary>
        [JsonProperty("Items")]
        public ItemStorage Items { get; set; }
    }

    public class LeagueParams
    {
        [JsonProperty("scoreToEnter")]
        public int ScoreToEnter { get; set; }

        [JsonProperty("rewardsByPlace")]
        public List<Reward> Rewards { get; set; }

        [JsonProperty("isOpened")]
        public bool IsOpened { get; set; }


        [JsonProperty("bonusLootPercent")]
        public decimal BonusLootPercent { get; set; }
    }

    public class LeagueBalance
    {
        [JsonProperty("playersInTable")]
        public int PlayersInTable { get; set; }

        [JsonProperty("startTime")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime StartTime { get; set; }

        [JsonProperty("endTime")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime EndTime { get; set; }

        [JsonProperty("rewardExpirationTime")]
        public TimeSpan RewardExpirationTime { get; set; }

        [JsonProperty("scoreLimit")]
        public int ScoreLimit { get; set; }

        [JsonProperty("leagues")]
        public List<LeagueParams> Leagues { get; set; }

        /// <summary>
        /// Scans from the last league down and returns the highest index whose ScoreToEnter the
        /// score reaches, skipping closed leagues unless includeClosed is set. With thresholds 0,
        /// 100 and 500 and a score of 300, it returns 1; if league 1 is closed, it returns 0. When
        /// nothing matches, including an empty list, it also returns 0.
        /// </summary>
        public int FindLeague(int score, bool includeClosed)
        {
            for (int i = Leagues.Count - 1; i >= 0; --i)
            {
                if (score >= Leagues[i].ScoreToEnter)
                {
                    if (includeClosed || Leagues[i].IsOpened)
                    {
                        return i;
                    }
                }
            }

            // No leagues to enter or closed
            return 0;
        }

        /// <summary>
        /// Defaults for an instance built without data: a ten-minute window and a single league
        /// whose first-place reward is 10 premium.
        /// </summary>
        public LeagueBalance()
        {
            StartTime = new DateTime(2016, 4, 28, 12, 0, 0, DateTimeKind.Utc);
            EndTime = new DateTime(2016, 4, 28, 12, 10, 0, DateTimeKind.Utc);

            Leagues = new System.Collections.Generic.List<LeagueParams>();
            var params1 = new LeagueParams();
            params1.Rewards = new System.Collections.Generic.List<Reward>();

            var reward = new Reward();
            reward.Items = new ItemStorage();
            reward.Items.Add(new ItemStorage(CurrencyItem.Premium, 10));
            params1.Rewards.Add(reward);

            Leagues.Add(params1);
        }
    }

    public class OnlineRatingsTableParams
    {
        [JsonProperty("heroLevelToEnter")]
        public int HeroLevelToEnter { get; set; }

        [JsonProperty("rewardsByPlace")]
        public List<Reward> Rewards { get; set; }
    }

    public class EconomicsBalance
    {
        [JsonProperty("maxAdsPerDay")]
        public int MaxAdsPerDay { get; set; }

        [JsonProperty("armyHireCountToEnableAds")]
        public int ArmyHireCountToEnableAds { get; set; }

        [JsonProperty("timeToPremium")]
        public List<KeyValuePair<int, int>> TimeToPremium { get; set; }

        [JsonProperty("resourcesToPremium")]
        public List<KeyValuePair<int, int>> ResourcesToPremium { get; set; }

        /// <summary>
        /// Interpolates linearly between the table's (seconds, premium) points. Non-positive time
        /// gives 0, and times up to the first key give the first value flat. Past the last key the
        /// final segment is extended. The table must be non-empty, and at least two entries are
        /// needed beyond the first key. Example with points (60,1) and (3600,20) at 1830 seconds:
        /// 1770·19/3540 + 1 = 10.5, and Math.Round on a decimal rounds halves to even, giving 10.
        /// </summary>
        public int ConvertTimeToPremium(Time time)
        {
            if (time.Seconds <= 0)
                return 0;

            int dictIdx = 0;
            for (; dictIdx < TimeToPremium.Count; dictIdx++)
            {
                if (time.Seconds <= TimeToPremium[dictIdx].Key)
                    break;
            }

            if (dictIdx == 0)
                return TimeToPremium[0].Value;

            dictIdx = Math.Min(dictIdx, TimeToPremium.Count - 1);

            return (int)Math.Round(((decimal)(time.Seconds - TimeToPremium[dictIdx - 1].Key) * (TimeToPremium[dictIdx].Value - TimeToPremium[dictIdx - 1].Value) / ((decimal)TimeToPremium[dictIdx].Key - TimeToPremium[dictIdx - 1].Key) + (decimal)TimeToPremium[dictIdx - 1].Value));
        }

        /// <summary>
        /// Same interpolation over the (amount, premium) table. With points (1000,5) and (3000,15),
        /// 2000 resources give 1000·10/2000 + 5 = 10.
        /// </summary>
        public int ConvertResourcesToPremium(int count)
        {
            if (count <= 0)
                return 0;

            int dictIdx = 0;
            for (; dictIdx < ResourcesToPremium.Count; dictIdx++)
            {
                if (count <= ResourcesToPremium[dictIdx].Key)
                    break;
            }

            if (dictIdx == 0)
                return ResourcesToPremium[0].Value;

            dictIdx = Math.Min(dictIdx, ResourcesToPremium.Count - 1);

            return (int)Math.Round(((decimal)(count - ResourcesToPremium[dictIdx - 1].Key) * (ResourcesToPremium[dictIdx].Value - ResourcesToPremium[dictIdx - 1].Value) / ((decimal)ResourcesToPremium[dictIdx].Key - ResourcesToPremium[dictIdx - 1].Key) + (decimal)ResourcesToPremium[dictIdx - 1].Value));
        }
    }

    public class OnlineRatingsBalance
    {
        [JsonProperty("resetDayByWeek")]
        public int ResetDayByWeek { get; set; }

        [JsonProperty("leagues")]
        public List<OnlineRatingsTableParams> Tables { get; set; }

        /// <summary>
        /// Returns a 1-based table id: the highest table whose HeroLevelToEnter the level reaches,
        /// plus one, or 1 when none qualifies. It pairs with GetTable, which takes the same 1-based
        /// id.
        /// </summary>
        public int FindTableByHeroLevel(int heroLevel)
        {
            for (int i = Tables.Count - 1; i >= 0; --i)
            {
                if (heroLevel >= Tables[i].HeroLevelToEnter)
                {
                    return i + 1;
                }
            }

            return 1;
        }

        /// <summary>
        /// Returns null for ids past the end. The id must be at least 1, or the index goes
        /// negative.
        /// </summary>
        public OnlineRatingsTableParams GetTable(int tableId)
        {
            if (tableId - 1 >= Tables.Count)
            {
                return null;
            }

            return Tables[tableId - 1];
        }

        /// <summary>
        /// Default of one table whose first-place reward is 10 premium.
        /// </summary>
        public OnlineRatingsBalance()
        {
            var params1 = new OnlineRatingsTableParams();
            params1.Rewards = new System.Collections.Generic.List<Reward>();

            var reward = new Reward();
            reward.Items = new ItemStorage();
            reward.Items.Add(new ItemStorage(CurrencyItem.Premium, 10));
            params1.Rewards.Add(reward);

            Tables = new System.Collections.Generic.List<OnlineRatingsTableParams>();
            Tables.Add(params1);
        }
    }

    public class TextRestrictions
    {
        [JsonProperty("minLength")]
        public int MinLength;

        [JsonProperty("maxLength")]
        public int MaxLength;

        [JsonProperty("maxLineCount")]
        public int MaxLineCount;

        public static readonly string PlayerName = "PlayerName";

        public static readonly string ClanName = "ClanName";

        public static readonly string ClanSlogan = "ClanSlogan";

        public static readonly string ClanRules = "ClanRules";
    }

    public class RaidComplexity
    {
        /// <summary>
        /// Read from a JSON array of arrays of decimals.
        /// </summary>
        [JsonProperty("levels")]
        public List<List<decimal>> Levels { get; set; }

        [JsonProperty("battlesCount")]
        public int BattlesCount { get; set; }

        [JsonProperty("winPercentToLevelUp")]
        public decimal WinPercentToLevelUp { get; set; }

        [JsonProperty("winPercentToLevelDown")]
        public decimal WinPercentToLevelDown { get; set; }

        [JsonProperty("raidCountResetInterval")]
        public TimeSpan RaidCountResetInterval { get; set; }

        [JsonProperty("depthDecrementInterval")]
        public TimeSpan DepthDecrementInterval { get; set; }

        [JsonProperty("depthDecrementMinimum")]
        public int DepthDecrementMinimum { get; set; }

    }

    public class TutorialRaidArmy
    {
        [JsonProperty("minHeroLevel")]
        public int MinHeroLevel { get; set; }

        [JsonProperty("army")]
        public List<ArmyElement> Army { get; set; }

        [JsonProperty("goldInStorage")]
        public ItemStorage GoldInStorage { get; set; }

        [JsonProperty("goldInVillages")]
        public ItemStorage GoldInVillages { get; set; }
    }

    public class LootParams
    {
        /// <summary>
        /// Maximum is an integer while Percent is a decimal.
        /// </summary>
        [JsonProperty("percent")]
        public decimal Percent;

        [JsonProperty("maximum")]
        public int Maximum;
    }
}

/*
 * Holds the game's global tuning values and the rules built on them. Each property is read from
 * and written to JSON under the key in its JsonProperty attribute. The constructor fills in
 * defaults that stay in place wherever loaded data does not replace them. The methods use these
 * values to build and recognize chat room ids by prefix, check clan permissions by comparing
 * ClanRole values, scale experience bonuses, and pick prices by the home town's level, clamping
 * high levels to the last list entry. The IBalanceDataContainer hooks BeforeSave, AfterLoad and
 * BuildSelfIndex do nothing here.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using MathLib;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using System.Linq;
using Priority_Queue;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class CommonBalance : IBalanceDataContainer
    {
        [JsonProperty("minClientVersion")]    public string                           MinClientVersion { get; set; }
        [JsonProperty("battleVersion")]    public int                              BattleVersion { get; set; }
        [JsonProperty("economicsSettings")]    public EconomicsBalance                 Economics { get; set; }
        [JsonProperty("dailyQuestBalance")]    public DailyQuestBalance                DailyQuestBalance { get; set; }
        [JsonProperty("tutorialDailyQuests")]    public List<TutorialDailyQuest>         TutorialDailyQuests { get; set; }
        [JsonProperty("defaultCastleMap")]    public string                           DefaultCastleMap { get; set; }
        [JsonProperty("defaultTerritoryMap")]    public string                           DefaultTerritoryMap { get; set; }
        [JsonProperty("enemyViewTime")]    public int                              EnemyViewTime { get; set; }
        [JsonProperty("enemySearchAttempts")]    public int                              EnemySearchAttempts { get; set; }
        [JsonProperty("enemySearchPeriod")]    public decimal                          EnemySearchPeriod { get; set; }
        /// <summary>
        /// One price per home town level, starting at level 1, looked up through
        /// GetEnemySearchPrice; levels above the list's length reuse the last entry.
        /// </summary>
        [JsonProperty("enemySearchPrices")]    public List<ItemStorage>                EnemySearchPrices { get; set; }
        [JsonProperty("enemySearchScoutPrice")]    public ItemStorage                      EnemySearchScoutPrice { get; set; }

        /// <summary>
        /// The constructor sets this pair to -200 and 200; the fake-enemy pair below gets no
        /// default and stays 0 unless data sets it.
        /// </summary>
        [JsonProperty("raidEnemyEstimatedPowerLowerBoundDelta")]    public int                              RaidEnemyEstimatedPowerLowerBoundDelta { get; set; }
        [JsonProperty("raidEnemyEstimatedPowerUpperBoundDelta")]    public int                              RaidEnemyEstimatedPowerUpperBoundDelta { get; set; }
        [JsonProperty("raidFakeEnemyEstimatedPowerLowerBoundDelta")]    public int                              RaidFakeEnemyEstimatedPowerLowerBoundDelta { get; set; }
        [JsonProperty("raidFakeEnemyEstimatedPowerUpperBoundDelta")]    public int                              RaidFakeEnemyEstimatedPowerUpperBoundDelta { get; set; }
        [JsonProperty("raidRequiredThLevel")]    public int                              RaidRequiredThLevel { get; set; }
        /// <summary>
        /// Starts as an empty list in the constructor.
        /// </summary>
        [JsonProperty("raidStorageLootPercent")]    public List<LootParams>                 RaidStorageLootPercent { get; set; }
        [JsonProperty("raidVillagesLootPercent")]    public decimal                          RaidVillagesLootPercent { get; set; }

        [JsonProperty("raidComplexity")]    public RaidComplexity                   RaidComplexity { get; set; }

        [JsonProperty("onlineEnemyEstimatedPowerMaxDelta")]    public int                              OnlineEnemyEstimatedPowerMaxDelta { get; set; }
        [JsonProperty("onlineEnemyAdditionalSupportPercent")]    public decimal                          OnlineEnemyAdditionalSupportPercent { get; set; }

        /// <summary>
        /// Defaults are 1 to 20 for raids and 1 to 50 for online PvP; the fake-enemy range has no
        /// default and stays 0 unless data sets it.
        /// </summary>
        [JsonProperty("raidRatingMin")]    public int                              RaidRatingMin { get; set; }
        [JsonProperty("raidRatingMax")]    public int                              RaidRatingMax { get; set; }
        [JsonProperty("raidFakeEnemyRatingMin")]    public int                              RaidFakeEnemyRatingMin { get; set; }
        [JsonProperty("raidFakeEnemyRatingMax")]    public int                              RaidFakeEnemyRatingMax { get; set; }

        [JsonProperty("onlinePvpRatingMin")]    public int                              OnlinePvpRatingMin { get; set; }
        [JsonProperty("onlinePvpRatingMax")]    public int                              OnlinePvpRatingMax { get; set; }

        [JsonProperty("leagueBalance")]    public LeagueBalance                    LeagueBalance { get; set; }
        [JsonProperty("onlineRatingsBalance")]    public OnlineRatingsBalance             OnlineRatingsBalance { get; set; }

        /// <summary>
        /// Defaults are 15, 5, 15 and 60 seconds, in the order declared here.
        /// </summary>
        [JsonProperty("onlineBattlePlayerToPlayerCooldown")]    public Time                             OnlineBattlePlayerToPlayerCooldown { get; set; }
        [JsonProperty("onlineBattleNextMatchCooldown")]    public Time                             OnlineBattleNextMatchCooldown { get; set; }
        [JsonProperty("onlineBattleAcceptTimeout")]    public Time                             OnlineBattleAcceptTimeout { get; set; }
        [JsonProperty("onlineBattleReconnectTimeout")]    public Time                             OnlineBattleReconnectTimeout { get; set; }
        /// <summary>
        /// One price per home town level, read by GetBattleWithdrawPrice with the same clamping to
        /// the last entry.
        /// </summary>
        [JsonProperty("battleWithdrawPrice")]    public List<ItemStorage>                BattleWithdrawPrice { get; set; }
        [JsonProperty("restoreArmyPrice")]    public ItemStorage                      RestoreArmyPrice { get; set; }
        [JsonProperty("resetSkillsPrice")]    public ItemStorage                      ResetSkillsPrice { get; set; }

        /// <summary>
        /// Defaults are 100 members, a 10-minute donate request, a 20-minute donate cooldown and a
        /// 2-minute join request timeout.
        /// </summary>
        [JsonProperty("maxClanSize")]    public int                              MaxClanSize { get; set; }
        [JsonProperty("donateRequestCooldownPrice")]    public ItemStorage                      DonateRequestCooldownPrice { get; set; }
        [JsonProperty("donateRequestLength")]    public Time                             DonateRequestLength { get; set; }
        [JsonProperty("donateRequestCooldown")]    public Time                             DonateRequestCooldown { get; set; }
        [JsonProperty("joinRequestTimeout")]    public Time                             JoinRequestTimeout { get; set; }

        /// <summary>
        /// VipExtraExpPercent defaults to 0.3 and feeds ComputeVipExp; PremiumUnitsExtraExpPercent
        /// feeds ComputePremiumUnitsExp and has no constructor default, so it is the decimal
        /// default of 0 unless data sets it.
        /// </summary>
        [JsonProperty("premiumUnitsExtraExpPercent")]    public decimal                          PremiumUnitsExtraExpPercent { get; set; }
        [JsonProperty("vipExtraExpPercent")]    public decimal                          VipExtraExpPercent { get; set; }
        [JsonProperty("vipUpgradeSpeedPercent")]    public decimal                          VipUpgradeSpeedPercent { get; set; }

        /// <summary>
        /// Defaults are 0.1 for a loss and 1.0 for both a win and a PvE battle.
        /// </summary>
        [JsonProperty("battleLoseExpModifier")]    public decimal                          BattleLoseExpModifier { get; set; }
        [JsonProperty("battleWinExpModifier")]    public decimal                          BattleWinExpModifier { get; set; }
        [JsonProperty("pveBattleExpModifier")]    public decimal                          PveBattleExpModifier { get; set; }

        /// <summary>
        /// Starts with the "attack" skill at 1.
        /// </summary>
        [JsonProperty("defaultHeroSkills")]    public SkillsDict                       DefaultHeroSkills { get; set; }

        /// <summary>
        /// Starts as a single "archer_1" with count 1 in slot 7.
        /// </summary>
        [JsonProperty("startHeroArmy")]    public List<ArmyElement>                StartHeroArmy { get; set; }
        [JsonProperty("startResources")]    public ItemStorage                      StartResources { get; set; }

        /// <summary>
        /// Defaults are 0.3 and 0.5.
        /// </summary>
        [JsonProperty("instantDiscount")]    public decimal                          InstantDiscount { get; set; }
        [JsonProperty("extraSlotDiscount")]    public decimal                          ExtraSlotDiscount { get; set; }

        /// <summary>
        /// Keyed by the TextRestrictions name constants; the constructor adds entries for player
        /// name, clan name, clan slogan and clan rules.
        /// </summary>
        [JsonProperty("textsRestrictions")]    public TextRestrictionsDict             TextsRestrictions { get; set; }

        [JsonProperty("tutorialRaidArmies")]    public List<TutorialRaidArmy>           TutorialRaidArmies { get; set; }

        /// <summary>
        /// Json.NET reads and writes this private field directly because of its JsonProperty
        /// attribute. If the data has no such key, the field keeps 0.1. The property below only
        /// exposes it for reading.
        /// </summary>
        [JsonProperty("collectIndicatorPercent")]    private float                           _collectIndicatorPercent = 0.1f;
        /// <summary>
        /// Percent of main town vitality that will 
        /// be drawn after showing collect indicator
        /// </summary>
        public float CollectIndicatorPercent
        {
            get { return _collectIndicatorPercent; }
        }
		
		/// <summary>
		/// This list and the TimeSpan lists below get no constructor default, so they are null
		/// unless data sets them.
		/// </summary>
		[JsonProperty("shieldLengthByKilledArmyPercent")] public List<KeyValuePair<decimal, TimeSpan>>  ShieldLengthByKilledArmyPercent { get; set; }
        [JsonProperty("minimalShieldLengthIfLose")] public List<TimeSpan>                         MinimalShieldLengthIfLose { get; set; }
                 
        [JsonProperty("excludeFromRaidTimeout")] public TimeSpan                               ExcludeFromRaidTimeout { get; set; }

        /// <summary>
        /// The JSON keys are spelled "aiAutoRaidTimoutMin" and "aiAutoRaidTimoutMax" while the
        /// properties say Timeout; data files must use the key spelling for these values to load.
        /// </summary>
        [JsonProperty("aiAutoRaidTimoutMin")] public TimeSpan                               AiAutoRaidTimeoutMin { get; set; }
        [JsonProperty("aiAutoRaidTimoutMax")] public TimeSpan                               AiAutoRaidTimeoutMax { get; set; }
        [JsonProperty("aiAutoRaidComplexityChangeOnWin")] public decimal                                AiAutoRaidComplexityChangeOnWin { get; set; }
        [JsonProperty("aiAutoRaidComplexityChangeOnLose")] public decimal                                AiAutoRaidComplexityChangeOnLose { get; set; }
        
        [JsonProperty("serverShutdownNotificationTimes")] public List<TimeSpan>                         ServerShutdownNotificationTimes { get; set; }

        public CommonBalance()
        {
            MinClientVersion = "1.0.0";
            DefaultCastleMap = "DefaultCastleMap";
            DefaultTerritoryMap = "DefaultTerritoryMap";
            
            LeagueBalance = new LeagueBalance();
            OnlineRatingsBalance = new OnlineRatingsBalance();
            RaidEnemyEstimatedPowerLowerBoundDelta = -200;
            RaidEnemyEstimatedPowerUpperBoundDelta = 200;
            RaidStorageLootPercent = new List<LootParams>();
            RaidVillagesLootPercent = 0.5m;

            OnlineEnemyEstimatedPowerMaxDelta = 200;

            RaidRatingMin = 1;
            RaidRatingMax = 20;

            OnlinePvpRatingMin = 1;
            OnlinePvpRatingMax = 50;

            MaxClanSize = 100;
            // 10 * 60 gives 600 seconds; the cooldown below is 1200 seconds and the join timeout
            // 120 seconds.
            DonateRequestLength = Time.FromSeconds(10 * 60);
            DonateRequestCooldown = Time.FromSeconds(20 * 60);
            JoinRequestTimeout = Time.FromSeconds(2 * 60);

            RestoreArmyPrice = new ItemStorage(CurrencyItem.Premium, 5);

            BattleWithdrawPrice = new List<ItemStorage>();
            // Premium prices of 10, 50, 100 and 150 for home town levels 1 through 4 and above.
            BattleWithdrawPrice.Add(new ItemStorage(CurrencyItem.Premium, 10));
            BattleWithdrawPrice.Add(new ItemStorage(CurrencyItem.Premium, 50));
            BattleWithdrawPrice.Add(new ItemStorage(CurrencyItem.Premium, 100));
            BattleWithdrawPrice.Add(new ItemStorage(CurrencyItem.Premium, 150));

            ResetSkillsPrice = new ItemStorage(CurrencyItem.Premium, 5);

            VipExtraExpPercent = 0.3m;

            DefaultHeroSkills = new SkillsDict();
            DefaultHeroSkills["attack"] = 1;

            StartHeroArmy = new List<ArmyElement>();
            // SlotId, Count and ItemEdid are set through an object initializer.
            StartHeroArmy.Add(new ArmyElement { SlotId = 7, Count = 1, ItemEdid = "archer_1" });

            StartResources = new ItemStorage();
            StartResources.Add(CurrencyItem.Gold, 100);
            StartResources.Add(CurrencyItem.Premium, 10);

            EnemySearchPrices = new List<ItemStorage>();
            // Gold prices of 1,000, 5,000, 25,000 and 100,000 for home town levels 1 through 4 and
            // above.
            EnemySearchPrices.Add(new ItemStorage(CurrencyItem.Gold, 1000));
            EnemySearchPrices.Add(new ItemStorage(CurrencyItem.Gold, 5000));
            EnemySearchPrices.Add(new ItemStorage(CurrencyItem.Gold, 25000));
            EnemySearchPrices.Add(new ItemStorage(CurrencyItem.Gold, 100000));

            OnlineBattlePlayerToPlayerCooldown = Time.FromSeconds(1 * 15);
            OnlineBattleNextMatchCooldown = Time.FromSeconds(1 * 5);
            OnlineBattleAcceptTimeout = Time.FromSeconds(1 * 15);
            OnlineBattleReconnectTimeout = Time.FromSeconds(1 * 60);

            InstantDiscount = 0.3m;
            ExtraSlotDiscount = 0.5m;

            TextsRestrictions = new TextRestrictionsDict();
            TextsRestrictions.Add(TextRestrictions.PlayerName, new TextRestrictions { MinLength = 3, MaxLength = 15, MaxLineCount = 1 });
            TextsRestrictions.Add(TextRestrictions.ClanName, new TextRestrictions { MinLength = 3, MaxLength = 15, MaxLineCount = 1 });
            TextsRestrictions.Add(TextRestrictions.ClanSlogan, new TextRestrictions { MinLength = 3, MaxLength = 50, MaxLineCount = 3 });
            TextsRestrictions.Add(TextRestrictions.ClanRules, new TextRestrictions { MinLength = 3, MaxLength = 180, MaxLineCount = 10 });

            BattleWinExpModifier = 1.0m;
            BattleLoseExpModifier = 0.1m;
            PveBattleExpModifier = 1.0m;

            Economics = new EconomicsBalance();
            Economics.MaxAdsPerDay = 2;
                        
            // Each pair holds a number of seconds and a premium amount. The seconds rise through
            // one second, one minute, one hour (Time.SecondsInHour), one day (86,400) and one week
            // (604,800); for example, the one-hour key holds 20.
            Economics.TimeToPremium = new List<KeyValuePair<int, int>>();
            Economics.TimeToPremium.Add(new KeyValuePair<int, int>(1, 1));
            Economics.TimeToPremium.Add(new KeyValuePair<int, int>(60, 1));
            Economics.TimeToPremium.Add(new KeyValuePair<int, int>(Time.SecondsInHour, 20));
            Economics.TimeToPremium.Add(new KeyValuePair<int, int>(60 * 60 * 24, 260));
            Economics.TimeToPremium.Add(new KeyValuePair<int, int>(60 * 60 * 24 * 7, 1000));

            // Each pair holds a resource amount and a premium amount, with amounts rising by
            // powers of ten from 1 to 10,000,000; for example, 1,000 holds 5.
            Economics.ResourcesToPremium = new List<KeyValuePair<int, int>>();
            Economics.ResourcesToPremium.Add(new KeyValuePair<int, int>(1, 1));
            Economics.ResourcesToPremium.Add(new KeyValuePair<int, int>(100, 1));
            Economics.ResourcesToPremium.Add(new KeyValuePair<int, int>(1000, 5));
            Economics.ResourcesToPremium.Add(new KeyValuePair<int, int>(10000, 25));
            Economics.ResourcesToPremium.Add(new KeyValuePair<int, int>(100000, 125));
            Economics.ResourcesToPremium.Add(new KeyValuePair<int, int>(1000000, 600));
            Economics.ResourcesToPremium.Add(new KeyValuePair<int, int>(10000000, 3000));

            RaidRequiredThLevel = 3;
        }

        /// <summary>
        /// Appends the id to the "clan_" prefix, so clan 15 gives "clan_15". IsChatRoomClan
        /// recognizes such ids by the same prefix.
        /// </summary>
        public string GetClanChatRoomId(long clanId)
        {
            return "clan_" + clanId;
        }

        /// <summary>
        /// Gets server-to-client key for private chat.
        /// </summary>
        public string GetPrivateChatRoomId(long userId1, long userId2)
        {
            // Putting the smaller id first makes the room id independent of argument order. Both
            // (42, 7) and (7, 42) give "private_7_42".
            if (userId1 > userId2)
                MathLib.Math.Swap(ref userId1, ref userId2);

            return "private_" + userId1 + "_" + userId2;
        }

        public bool IsChatRoomClan(string roomId)
        {
            // Only the prefix is tested, so any string starting with "clan_" counts as a clan
            // room.
            return roomId.StartsWith("clan_");
        }

        public bool IsChatRoomPrivate(string roomId)
        {
            return roomId.StartsWith("private_");
        }

        public bool CanKickClanMember(ClanRole myRole, ClanRole playerRole)
        {
            // Compares the ClanRole values, so only a strictly higher value may kick a lower one;
            // members of equal role cannot kick each other.
            return myRole > playerRole;
        }

        public bool CanChangeClanMemberRole(ClanRole myRole, ClanRole playerRoleBefore, ClanRole playerRoleAfter)
        {
            // A target role at or below None, or at or above Total, is rejected before any rank
            // check.
            if (playerRoleAfter <= ClanRole.None || playerRoleAfter >= ClanRole.Total)
                return false;

            // The member's current role and the new role must both be strictly below the caller's
            // own. So no one can raise a member to their own rank or change a member of equal or
            // higher rank.
            return myRole > playerRoleBefore && myRole > playerRoleAfter;
        }

        public bool CanChangeClanSettings(ClanRole myRole)
        {
            // Only Leader and Coleader qualify; CanAcceptJoinRequests below applies the same test.
            return myRole == ClanRole.Leader || myRole == ClanRole.Coleader;
        }

        public bool CanAcceptJoinRequests(ClanRole myRole)
        {
            return myRole == ClanRole.Leader || myRole == ClanRole.Coleader;
    }

        public bool CanDonateUnit(PrivateProfile profile, Unit unit)
        {
            // Only entries of UnitType.Unit can be donated, and the type named by
            // Balance.UnitsBalance.PeasantName is excluded.
            if (unit.BalanceData.UnitType != UnitType.Unit ||
                unit.BalanceData.Type == Balance.UnitsBalance.PeasantName)
            return false;

            if (Balance.ShopBalance.IsPremiumUnit(unit.BalanceData.Type))
            {
                // List.Find returns the first activation for this unit type, or null when there is
                // none.
                var activation = profile.UnitActivationStates.Find(x => x.UnitType == unit.BalanceData.Type);
                // An activation that expires exactly at CurrentThinkTime counts as expired.
                if (activation == null || activation.ExpirationTime <= profile.CurrentThinkTime)
                    return false;
            }

            return true;
        }


        public int ComputeVipExp(int exp)
        {
            // Zero experience gives no bonus. Any other amount gives at least 1: with 0.3, exp 50
            // gives 15, while exp 2 gives 0.6, which truncates to 0 and is raised to 1.
            if (exp == 0)
                return 0;

            return System.Math.Max(1, (int)(exp * VipExtraExpPercent));
        }

        public int ComputePremiumUnitsExp(int exp, int unitsCount)
        {
            if (exp == 0 || unitsCount == 0)
                return 0;

            // The cast truncates toward zero before the floor of 1 is applied. With a percent of
            // 0.1, exp 40 and 3 units give 12.
            return System.Math.Max(1, (int)(exp * PremiumUnitsExtraExpPercent * unitsCount));
        }

        public ItemStorage GetEnemySearchPrice(int thLevel)
        {
            // Levels above the list's length are clamped to its last entry. With four prices,
            // level 6 becomes 4 and reads index 3, which is 100,000 gold by default. The level is
            // expected to be 1 or more, since index thLevel - 1 is read.
            thLevel = System.Math.Min(thLevel, EnemySearchPrices.Count);
            return EnemySearchPrices[thLevel - 1];
        }

        public ItemStorage GetEnemySearchPrice(PrivateProfile privateProfile)
        {
            // Takes the level from the home town's TypeLevelComponent balance data.
            var thLevel = privateProfile.MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level;
            return GetEnemySearchPrice(thLevel);
        }

        public ItemStorage GetBattleWithdrawPrice(PrivateProfile privateProfile)
        {
            var thLevel = privateProfile.MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level;
            // Uses the same clamping as GetEnemySearchPrice: by default level 2 gives 50 premium,
            // and level 9 gives the last entry, 150.
            thLevel = System.Math.Min(thLevel, BattleWithdrawPrice.Count);
            return BattleWithdrawPrice[thLevel - 1];
        }

        public string Payload { 
            get { 
                return "PAYLOAD_SECRET_PLACEHOLDER";
            }
        }

        public void BeforeSave()
        {
        }

        public virtual void AfterLoad(BalanceDataIndex dataIndex)
        {
        }

        public void BuildSelfIndex()
        {
        }

        /// <summary>
        /// [JsonArray] makes Json.NET use an array contract for this dictionary, so it is written
        /// and read as a JSON array of key/value entries instead of a JSON object.
        /// TextRestrictionsDict below does the same.
        /// </summary>
        [JsonArray]
        public class SkillsDict : Dictionary<string, int>
        {
        }

        [JsonArray]
        public class TextRestrictionsDict : Dictionary<string, TextRestrictions>
        {
        }
    }
}

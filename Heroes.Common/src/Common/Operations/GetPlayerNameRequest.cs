/*
 * Defines the player-info request (code 60) and the data sent back for it. PlayerInfo holds a
 * player's basic public fields and can carry a PlayerInfoStatistics. Fill builds those statistics
 * from a private profile's counters and from the quest balance. For each achievement chain, Fill
 * reports only the level the player has reached.
 */
using System.Collections.Generic;
using Heroes.Common;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
	public class GetPlayerNameRequest : IOperation
	{
		public int Code
		{
			get { return 60; }
		}

		[JsonProperty]
		public List<long> PlayerIds;

		/// <summary>
		/// Kept as a plain int on the wire; the PlayerInfoLevel enum below declares the values
		/// Basic = 1 and WithStatistics = 2.
		/// </summary>
		[JsonProperty]
		public int InfoLevel;

		public enum PlayerInfoLevel
		{
			Basic = 1,
			WithStatistics = 2
		}
	}

	public class PlayerInfoStatistics
    {
        public class PlayerInfoClanData
        {
            [JsonProperty]
            public ClanRole Role
            {
                get;
                set;
            }

            [JsonProperty]
            public int TotalDonatedUnits
            {
                get;
                set;
            }

            [JsonProperty]
            public ClanInfo ClanInfo
            {
                get;
                set;
            }
        }

        [JsonProperty]
        public int League;

        [JsonProperty]
        public int RaidCount;

        [JsonProperty]
        public int RaidWonCount;

        [JsonProperty]
        public int DefenceCount;

        [JsonProperty]
        public int DefenceWonCount;

        [JsonProperty]
        public int OnlinePvpCount;

        [JsonProperty]
        public int OnlinePvpWonCount;

        [JsonProperty]
        public ItemStorage OnlineBets;

        [JsonProperty]
        public List<int> Achievements;

        [JsonProperty]
        public PlayerInfoClanData ClanData;

		public void Fill(IQuestExecutionContext context, PrivateProfile privateProfile)
		{
			RaidCount = privateProfile.Counters.RaidCount;
			RaidWonCount = privateProfile.Counters.RaidWonCount;
			DefenceCount = privateProfile.Counters.DefenceCount;
			DefenceWonCount = privateProfile.Counters.DefenceWonCount;
			OnlinePvpCount = privateProfile.Counters.OnlinePvpCount;
			OnlinePvpWonCount = privateProfile.Counters.OnlinePvpWonCount;
			// Net bet result: bets won are added and bets lost are subtracted in one fresh
			// storage, so it holds won minus lost.
			OnlineBets = new ItemStorage();
			OnlineBets.Add(privateProfile.Counters.OnlineBetsWon);
			OnlineBets.Subtract(privateProfile.Counters.OnlineBetsLost);
			Achievements = new List<int>();
			// An achievement id is added only when that quest is Closed or Finished and the next
			// level in its chain either does not exist or is Active. For example, with levels 1
			// and 2 finished and level 3 active, only level 2 is added; level 1 is skipped because
			// its next level is finished, not active.
			foreach (var quest in Balance.Balance.QuestBalance.Data)
			{
				if (quest.Tag == QuestTag.Achievement)
				{
					if (quest.GetState(context) == QuestState.Closed || quest.GetState(context) == QuestState.Finished)
					{
						var nextQuest = quest.GetSiblingLevel(1);
						if (nextQuest == null || nextQuest.GetState(context) == QuestState.Active)
							Achievements.Add(quest.GetId());
					}
				}
			}
		}
	}

	public class PlayerInfo
	{
		[JsonProperty]
		public string Name;

		[JsonProperty]
		public string ClanName;

		[JsonProperty]
		public int VipDeactivationTime;

		[JsonProperty]
		public int HeroLevel;

		[JsonProperty]
		public int TownhallLevel;

		[JsonProperty]
		public int Score;

		[JsonProperty]
		public bool IsOnline;

		[JsonProperty]
		public int LastTimeInGame;

		[JsonProperty]
		public long VkUserId;
		
		[JsonProperty]
		public bool ExcludeFromRaidSearch;

		[JsonProperty]
		public PlayerInfoStatistics Statistics;

		/// <summary>
		/// Hash and Equals cover the ten scalar fields but not Statistics, so two infos that differ
		/// only in statistics compare equal; null names hash as 0.
		/// </summary>
		public override int GetHashCode()
		{
			return (Name == null ? 0 : Name.GetHashCode()) ^ (ClanName == null ? 0 : ClanName.GetHashCode()) ^ VipDeactivationTime.GetHashCode() ^ HeroLevel.GetHashCode() ^ TownhallLevel.GetHashCode() ^ Score.GetHashCode() ^
				IsOnline.GetHashCode() ^ LastTimeInGame.GetHashCode() ^ VkUserId.GetHashCode() ^ ExcludeFromRaidSearch.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var info = obj as PlayerInfo;
			if (info == null)
				return false;

			return info.Name == Name && info.ClanName == ClanName && info.VipDeactivationTime == VipDeactivationTime && info.HeroLevel == HeroLevel && info.TownhallLevel == TownhallLevel && info.Score == Score &&
				info.IsOnline == IsOnline && info.LastTimeInGame == LastTimeInGame && info.VkUserId == VkUserId && info.ExcludeFromRaidSearch == ExcludeFromRaidSearch;
		}
	}

	public class GetPlayerInfoResponse
	{
		[JsonProperty]
		public List<PlayerInfo> Infos;
	}
}

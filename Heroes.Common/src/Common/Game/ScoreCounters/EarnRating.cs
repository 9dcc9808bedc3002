/*
 * Turns rating earned in battles of one configured type into quest score: DoActivate subscribes
 * OnEvent to BattleResults messages, and OnEvent asks the message's battle type for the player's
 * raid and arena scores and adds their sum.
 */
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using BattleResults = Heroes.Common.Game.QuestConditions.QuestMessages.BattleResults;
using Newtonsoft.Json;
using Heroes.Common.Tools.MessageBox;

namespace Heroes.Common.Game.ScoreCounters
{
	public class EarnRating : ScoreCounter
	{
		[JsonProperty("battleType")]
		public BattleType BattleType { get; set; }

		protected override Heroes.Common.Tools.MessageBox.ISubscription DoActivate()
		{
			return Subscribe<BattleResults>(OnEvent);
		}

		private void OnEvent(IQuestExecutionContext context, BattleResults msg)
		{
			// Only battles of the configured type count.
			if (BattleType != msg.BattleType.Type)
			{
				return;
			}

			var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
			// Both scores are read for this profile's id from the same results; raid 12 and arena
			// -5 would add 7.
			int raidScore = msg.BattleType.GetRaidScore(profile.ProfileId, msg.Results);
			int arenaScore = msg.BattleType.GetArenaScore(profile.ProfileId, msg.Results);

			// Raid and arena scores are summed and added even when zero or negative.
			int score = raidScore + arenaScore;
			AddScore(context, score);
		}
	}
}

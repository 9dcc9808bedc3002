/*
 * Score counter that, each time a daily quest finishes, awards the game-event reward for that
 * quest's rarity, and exposes those rewards as text variables.
 */
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Newtonsoft.Json;
using Heroes.Common.Operations;
using Heroes.Common.Tools.MessageBox;

namespace Heroes.Common.Game.ScoreCounters
{
	public class FinishDailyQuests : ScoreCounter
	{
		protected override Heroes.Common.Tools.MessageBox.ISubscription DoActivate()
		{
			return Subscribe<DailyQuestFinished>(OnEvent);
		}

		private void OnEvent(IQuestExecutionContext context, DailyQuestFinished msg)
		{
			int score = Balance.Balance.CommonBalance.DailyQuestBalance.Rarities[msg.Rarity].GameEventReward;
			// Rarities with a zero or negative reward add no score.
			if (score > 0)
			{
				AddScore(context, score);
			}
		}

		public override void FillTextVariables(List<KeyValuePair<string, object>> variables)
		{
			base.FillTextVariables(variables);
			// Adds one variable per rarity under a 1-based placeholder: %1% holds the reward read
			// at key 1, %2% the reward at key 2, and so on.
			for (int i = 0; i < Balance.Balance.CommonBalance.DailyQuestBalance.Rarities.Count; i++)
			{
				variables.Add(new KeyValuePair<string, object>(
					string.Format("%{0}%", i + 1), Balance.Balance.CommonBalance.DailyQuestBalance.Rarities[i+1].GameEventReward));
			}
		}
	}
}

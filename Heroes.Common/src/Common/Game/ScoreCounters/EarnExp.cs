/*
 * Turns experience gains into quest score: DoActivate subscribes OnEvent to ExpEarned messages,
 * and OnEvent passes each message's Exp amount to AddScore, so earning 40 experience adds 40.
 */
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Newtonsoft.Json;
using Heroes.Common.Tools.MessageBox;

namespace Heroes.Common.Game.ScoreCounters
{
	public class EarnExp : ScoreCounter
	{
		protected override Heroes.Common.Tools.MessageBox.ISubscription DoActivate()
		{
			return Subscribe<ExpEarned>(OnEvent);
		}

		private void OnEvent(IQuestExecutionContext context, ExpEarned msg)
		{
			// Zero or negative amounts are ignored; only gains add score.
			int score = msg.Exp;
			if (score > 0)
			{
				AddScore(context, score);
			}
		}
	}
}

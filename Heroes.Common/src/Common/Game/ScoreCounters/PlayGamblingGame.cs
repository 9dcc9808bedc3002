/*
 * Score counter that, for each gambling game played, adds the configured WinScore or LoseScore
 * according to the result.
 */
using System.Collections.Generic;
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Newtonsoft.Json;
using Heroes.Common.Operations;
using Heroes.Common.Tools.MessageBox;

namespace Heroes.Common.Game.ScoreCounters
{
	public class PlayGamblingGame : ScoreCounter
	{
		[JsonProperty("winScore")]
		public int WinScore { get; set; }

		[JsonProperty("loseScore")]
		public int LoseScore { get; set; }

		protected override Heroes.Common.Tools.MessageBox.ISubscription DoActivate()
		{
			return Subscribe<GamblingGamePlayed>(OnEvent);
		}

		private void OnEvent(IQuestExecutionContext context, GamblingGamePlayed msg)
		{
			AddScore(context, msg.IsWin ? WinScore : LoseScore);
		}

		public override void FillTextVariables(List<KeyValuePair<string, object>> variables)
		{
			base.FillTextVariables(variables);
			// The variable is added with a null value, so it supplies only its name under the key
			// GameEventData.ForceShowGamblingGameButtonVariable.
			variables.Add(new KeyValuePair<string, object>(Operations.GameEventData.ForceShowGamblingGameButtonVariable, null));
		}
	}
}

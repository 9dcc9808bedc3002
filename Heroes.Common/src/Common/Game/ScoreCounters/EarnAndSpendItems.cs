using System;
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Newtonsoft.Json;
using Heroes.Common.Tools.MessageBox;

namespace Heroes.Common.Game.ScoreCounters
{
	public class EarnAndSpendItems : ScoreCounter
	{
		[JsonProperty("itemType")]
		public Item ItemType { get; set; }
		
		protected override Heroes.Common.Tools.MessageBox.ISubscription DoActivate()
		{
			return Subscribe<ItemsChanged>(OnEvent);
		}

		/// <summary>
		/// Both gains and spending of ItemType raise score by the absolute amount.
		/// </summary>
		private void OnEvent(IQuestExecutionContext context, ItemsChanged msg)
		{
			var value = msg.Items.GetItemCount(ItemType);
			if (value == 0)
			{
				return;
			}

			// Losses caused by "rb", "ob" or "pb" add nothing; gains caused by "ha" add nothing.
			if (value < 0)
			{
				// don't increase score for gold/elixir/wood/stone when items are decreased in raid/online/pvp battles
				if (msg.StatisticsCause == "rb" ||
				    msg.StatisticsCause == "ob" ||
				    msg.StatisticsCause == "pb"
					)
				{
					return;
				}
			}

			if (value > 0 && msg.StatisticsCause == "ha")
			{
				// don't increase score for gold when items are increased by hero ability (ha)
				return;
			}

			value = Math.Abs(value);
			// Cause "ccl" flips the sign, so +200 or -200 adds -200.
			if (msg.StatisticsCause == "ccl")
			{
				value *= -1;
			}

			AddScore(context, value);
		}
	}
}

/*
 * Score counter that, on each battle result, sums the damage in the battle's HpChanged messages.
 * Damage to units not owned by the player adds, whoever dealt it. Damage to the player's own units
 * subtracts only when CountAlliesToMinus is set.
 */
using System;
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Newtonsoft.Json;
using Heroes.Common.Tools.MessageBox;

namespace Heroes.Common.Game.ScoreCounters
{
	public class DealGamage : ScoreCounter
	{
		[JsonProperty("countAlliesToMinus")]
		public bool CountAlliesToMinus { get; set; }
		
		protected override Heroes.Common.Tools.MessageBox.ISubscription DoActivate()
		{
			return Subscribe<BattleResults>(OnEvent);
		}

		private void OnEvent(IQuestExecutionContext context, BattleResults msg)
		{
			var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;

			int totalDamage = 0;
			foreach (var questMessage in msg.Results.QuestMessages)
			{
				var hpChanged = questMessage as HpChanged;
				if (hpChanged != null)
				{
					// Healing counts as zero, since a rise in HP gives a negative difference.
					int damage = Math.Max(0, hpChanged.HpBefore - hpChanged.HpAfter);
					if (hpChanged.DestPlayerId == profile.ProfileId)
					{
						// player took damage
						if (CountAlliesToMinus)
						{
							totalDamage -= damage;
						}
					}
					else
					{
						totalDamage += damage;
					}
				}
			}
			// A net loss adds nothing rather than lowering the score. For example, 50 dealt and 80
			// taken with CountAlliesToMinus gives -30, which is dropped.
			if (totalDamage > 0)
			{
				AddScore(context, totalDamage);
			}
		}
	}
}

/*
 * Score counter that, after raid battles only, sums the Size of units killed in the battle's
 * HpChanged messages that pass the optional source and target filters. Kills by the player of
 * other players' units add their size, and with CountAlliesToMinus, kills of the player's units by
 * others subtract it. Only a positive total is added: killing two size-3 units while losing one
 * size-5 unit gives 1.
 */
using Heroes.Common.Balance;
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using BattleResults = Heroes.Common.Game.QuestConditions.QuestMessages.BattleResults;
using Newtonsoft.Json;
using Heroes.Common.Tools.MessageBox;

namespace Heroes.Common.Game.ScoreCounters
{
	// kill all units; count only killed units
	public class KillUnitsEx : ScoreCounter
	{
		[JsonProperty("srcUnitFilter")]
		public UnitFilter SrcUnitFilter { get; set; }

		[JsonProperty("destUnitFilter")]
		public UnitFilter DestUnitFilter { get; set; }

		[JsonProperty("countAlliesToMinus")]
		public bool CountAlliesToMinus { get; set; }

		protected override Heroes.Common.Tools.MessageBox.ISubscription DoActivate()
		{
			return Subscribe<BattleResults>(OnEvent);
		}

		private void OnEvent(IQuestExecutionContext context, BattleResults msg)
		{
			if (!(msg.BattleType is Battle.BattleType.RaidBattle))
			{
				// only raid battles
				return;
			}

			var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
			int totalKilled = 0;
			foreach (var questMessage in msg.Results.QuestMessages)
			{
				var hpChanged = questMessage as HpChanged;
				if (hpChanged != null)
				{
					if (SrcUnitFilter == null || SrcUnitFilter.IsMatches(hpChanged.SrcUnit))
					{
						if (DestUnitFilter == null || DestUnitFilter.IsMatches(hpChanged.DestUnit))
						{
							// A kill is the hit that takes HP from above zero to zero or below, so
							// later hits on a dead unit are ignored.
							if (hpChanged.HpAfter <= 0 && hpChanged.HpBefore > 0)
							{
								// killed!
								int size = hpChanged.DestUnit.Size;
								// Kills between two other players, or of the player's own unit by
								// the player, change nothing.
								if (hpChanged.SrcPlayerId == profile.ProfileId && hpChanged.DestPlayerId != profile.ProfileId)
								{
									// enemy killed
									totalKilled += size;
								}
								else if (CountAlliesToMinus && hpChanged.SrcPlayerId != profile.ProfileId && hpChanged.DestPlayerId == profile.ProfileId)
								{
									// ally killed
									totalKilled -= size;
								}
							}
						}
					}
				}
			}

			if (totalKilled > 0)
			{
				AddScore(context, totalKilled);
			}
		}
	}
}

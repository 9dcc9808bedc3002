/*
 * Score counter that adds one point for each HpChanged message in which a unit of the player takes
 * another player's unit from positive HP to zero or below. Optional filters on the attacking and
 * target units are checked first.
 */
using Heroes.Common.Balance;
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Newtonsoft.Json;
using Heroes.Common.Tools.MessageBox;

namespace Heroes.Common.Game.ScoreCounters
{
	public class KillUnits : ScoreCounter
	{
		[JsonProperty("srcUnitFilter")]
		public UnitFilter SrcUnitFilter { get; set; }

		[JsonProperty("destUnitFilter")]
		public UnitFilter DestUnitFilter { get; set; }

		protected override Heroes.Common.Tools.MessageBox.ISubscription DoActivate()
		{
			return Subscribe<HpChanged>(OnEvent);
		}

		private void OnEvent(IQuestExecutionContext context, HpChanged msg)
		{
			// A null filter accepts any unit.
			if (SrcUnitFilter != null && !SrcUnitFilter.IsMatches(msg.SrcUnit))
			{
				// unit filter not passed
				return;
			}
			if (DestUnitFilter != null && !DestUnitFilter.IsMatches(msg.DestUnit))
			{
				// unit filter not passed
				return;
			}

			var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;

			// increase score only for enemy units' killed
			if (
				msg.SrcPlayerId == profile.ProfileId
				&& msg.DestPlayerId != profile.ProfileId
				&& msg.HpAfter <= 0 && msg.HpBefore > 0
			)
			{
				// HpBefore must be positive, so a hit on a unit already at zero does not count as
				// a second kill.
				AddScore(context, 1);
			}
		}
	}
}

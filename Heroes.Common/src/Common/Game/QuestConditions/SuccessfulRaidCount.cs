using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Battle.BattleType;

namespace Heroes.Common.Game.QuestConditions
{
	/// <summary>
	/// Met once the player has won Count raids as the attacker while the quest was active. The
	/// wins are counted in the quest's CurrentValue.
	/// </summary>
	public class SuccessfulRaidCount : ConditionWithProgress
	{
		private Heroes.Common.Tools.MessageBox.ISubscription _subscription;

		public override void Init(Balance.Quests.QuestLogic questLogic)
		{
			base.Init(questLogic);
			// QuestLogic.Subscribe passes the messages on only while the quest is Active (always,
			// for an activation condition).
			_subscription = questLogic.Subscribe<QuestMessages.BattleResults>(OnBattleResults);
		}

		/// <summary>
		/// Entering Active counts the wins from zero again.
		/// </summary>
		public override void Reset(IQuestExecutionContext context)
		{
			base.Reset(context);
			context.GetQuestStateManager().GetStateObjForce(this.QuestLogic.Quest.GetId()).CurrentValue = 0;
		}

		/// <summary>
		/// The defender (EnemyRaidResponse.UserId) gets the same results in its profile; only a
		/// raid the profile's owner attacked and won counts.
		/// </summary>
		private void OnBattleResults(IQuestExecutionContext context, QuestMessages.BattleResults msg)
		{
			var raid = msg.BattleType as RaidBattle;
			if (raid == null)
			{
				return;
			}

			var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
			if (raid.EnemyRaidResponse.UserId != profile.ProfileId && msg.Results.WinnerPlayerId == profile.ProfileId)
			{
				AddCurrentValue(context, 1);
			}
		}
	}
}

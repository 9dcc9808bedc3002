namespace Heroes.Common.Game.QuestConditions.QuestMessages
{
	/// <summary>
	/// Published when the results of a battle are applied to a profile
	/// (BattleType.ApplyBattleResults), after the battle's own messages.
	/// </summary>
	public class BattleResults : IQuestMessage
	{
		/// <summary>
		/// the battle kind that applied the results (RaidBattle, OnlineBattle, ...)
		/// </summary>
		public Heroes.Common.Game.Battle.BattleType.BattleType BattleType { get; set; }

		public Heroes.Common.Game.Battle.BattleResults Results { get; set; }
	}
}

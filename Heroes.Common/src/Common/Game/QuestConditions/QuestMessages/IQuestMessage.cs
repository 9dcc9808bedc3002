namespace Heroes.Common.Game.QuestConditions.QuestMessages
{
	/// <summary>
	/// A message of something that happened to a profile, published with Balance.Publish to the
	/// quest conditions and the game event score counters. A battle gathers its messages in
	/// BattleResults.QuestMessages and publishes them when its results are applied.
	/// </summary>
	public interface IQuestMessage
	{
	}
}

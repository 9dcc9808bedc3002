namespace Heroes.Common.Game.QuestConditions.QuestMessages
{
	/// <summary>
	/// One game of the gambling game played.
	/// </summary>
	public class GamblingGamePlayed : IQuestMessage
	{
		public bool IsWin { get; set; }
	}
}

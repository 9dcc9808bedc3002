namespace Heroes.Common.Game.QuestConditions.QuestMessages
{
	/// <summary>
	/// Hero experience added to a profile.
	/// </summary>
	public class ExpEarned : IQuestMessage
	{
		public int Exp { get; set; }
	}
}

namespace Heroes.Common.Game.QuestConditions.QuestMessages
{
	/// <summary>
	/// A daily quest finished.
	/// </summary>
	public class DailyQuestFinished : IQuestMessage
	{
		/// <summary>
		/// the rarity of its slot, a key of DailyQuestBalance.Rarities
		/// </summary>
		public int Rarity { get; set; }
	}
}

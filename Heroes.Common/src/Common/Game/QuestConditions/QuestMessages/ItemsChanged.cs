namespace Heroes.Common.Game.QuestConditions.QuestMessages
{
	/// <summary>
	/// Items added to (positive counts) or spent from (negative counts) a profile.
	/// </summary>
	public class ItemsChanged : IQuestMessage
	{
		public ItemStorage Items { get; set; }

		/// <summary>
		/// the statistics cause of the change: "rb" raid battle, "ob" online battle, "pb" pve
		/// battle, "ha" hero ability, "qst" quest reward, ...
		/// </summary>
		public string StatisticsCause { get; set; }
	}
}

namespace Heroes.Common.Game.QuestConditions.QuestMessages
{
	/// <summary>
	/// Resources collected from a producing building (CollectResourcesRequest), published once
	/// they are in the profile.
	/// </summary>
	public class CartCollected : IQuestMessage
	{
		public ItemStorage Items { get; set; }
	}
}

namespace Heroes.Common.Balance.Quests
{
	/// <summary>
	/// Kind of quest. Balance data names it ("tag": "Daily"), so the names must stay as they are;
	/// Quest and Tutorial (the quests window's tab, listing the tutorial's quests with the ordinary ones)
	/// and Achievements are the client windows' names for Default and Achievement.
	/// </summary>
	public enum QuestTag
	{
		/// <summary>
		/// an ordinary quest
		/// </summary>
		Default = 0,
		/// <summary>
		/// a level of an achievement; its siblings share the edid up to the last underscore
		/// </summary>
		Achievement = 1,
		/// <summary>
		/// a quest the player does not see, such as one that activates a sale
		/// </summary>
		System = 2,
		/// <summary>
		/// a quest of a daily quest slot; only the server activates it
		/// </summary>
		Daily = 3,
		/// <summary>
		/// a quest of a game event (the client shows these apart)
		/// </summary>
		Event = 5,
		Quest = Default,
		Tutorial = Default,
		Achievements = Achievement
	}
}

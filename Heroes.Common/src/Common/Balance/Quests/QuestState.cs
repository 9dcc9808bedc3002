namespace Heroes.Common.Balance.Quests
{
	/// <summary>
	/// Quest state as QuestStateManager stores it per quest. The values are saved with the
	/// profile and sent in UpdateQuestStateRequest, so they must not be renumbered. The client's
	/// windows name some of them otherwise; those names follow Skipped.
	/// </summary>
	public enum QuestState
	{
		/// <summary>
		/// no state stored yet; Quest.Process decides whether the quest becomes Active
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// activation condition not met yet
		/// </summary>
		NotActive = 1,
		/// <summary>
		/// in progress: its conditions count the quest messages
		/// </summary>
		Active = 2,
		/// <summary>
		/// finish condition met, the reward waits to be picked
		/// </summary>
		Finished = 3,
		/// <summary>
		/// reward given
		/// </summary>
		Closed = 4,
		/// <summary>
		/// a daily quest the player skipped
		/// </summary>
		Skipped = 5,
		Initial = Undefined,
		Accepted = Active,
		Open = Active,
		CanComplete = Finished,
		IsPerformed = Finished,
		Completed = Closed,
		Done = Closed
	}
}

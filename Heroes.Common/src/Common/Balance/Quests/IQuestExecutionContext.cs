namespace Heroes.Common.Balance.Quests
{
	/// <summary>
	/// execution context for quests and conditions
	/// </summary>
	public interface IQuestExecutionContext
	{
		/// <summary>
		/// quest state manager
		/// </summary>
		QuestStateManager GetQuestStateManager();

		/// <summary>
		/// event processor reference
		/// </summary>
		IQuestEventsProcessor GetEventsProcessor();

		/// <summary>
		/// context user data getter
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		object GetCustomData(object arg);

		/// <summary>
		/// is player in clan
		/// </summary>
		bool IsJoinedToClan();
	}

	/// <summary>
	/// quest state changed callback
	/// </summary>
	public interface IQuestEventsProcessor
	{
		/// <summary>
		/// context.GetEventProcessor() and callback on state changed
		/// </summary>
		void OnQuestStateChanged(Quest quest, QuestState oldState, QuestState newState);
	}
}

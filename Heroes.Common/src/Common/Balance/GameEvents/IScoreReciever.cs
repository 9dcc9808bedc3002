using Heroes.Common.Balance.Quests;

namespace Heroes.Common.Balance.GameEvents
{
	/// <summary>
	/// score reciever, ScoreCounter feeds scores to GameEventData object
	/// </summary>
	public interface IScoreReciever
	{
		/// <summary>
		/// GameEventData implements this, so a ScoreCounter feeds scores straight to its event.
		/// </summary>
		void AddScore(IQuestExecutionContext context, int score);
	}
}

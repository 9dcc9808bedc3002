using Heroes.Common.Balance.GameEvents;

namespace Heroes.Common.Game
{
	/// <summary>
	/// What the profile reports to the side it runs on: the client's SystemContext, or the
	/// server's.
	/// </summary>
	public interface ISystemContext
	{
		void AddScoreToGameEvent(GameEventData gameEventData, string group, int scoreToAdd);
		void AddServerSideItem(Item item, int count);
		void LogStatistics(string msg);
		void OnHeroLevelUp(int newLevel);
		void UpdateDynamicProfileInDatabase();
	}
}

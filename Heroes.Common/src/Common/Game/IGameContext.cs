using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Map;

namespace Heroes.Common.Game
{
	/// <summary>
	/// What a shared operation runs in: the player's profile, its quest context and the battles it
	/// may start. The client's NetworkConnection is one; the server has its own around its copy.
	/// </summary>
	public interface IGameContext
	{
		PrivateProfile GetPrivateProfile();
		IQuestExecutionContext GetQuestExecutionContext();
		int EnemyRaidSearchAttempts { get; set; }
		void StartBattle(IArmy playerArmy, BattleResultsDelegate onResults);
		void StartPveBattle(int mapId, int battleId, IArmy playerArmy, ArmySquad enemyArmy, ItemStorage grabbableLoot, ItemStorage rewardLoot, int exp, BattleResultsDelegate onResults);
	}
}

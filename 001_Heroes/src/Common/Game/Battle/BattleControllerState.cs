namespace Heroes.Common.Game.Battle
{
	/// <summary>
	/// Where a BattleController is in its life: players join while WAITING_FOR_PLAYERS, StartBattle
	/// makes it WORKING, and CheckFinish makes it FINISHED once a side is out.
	/// </summary>
	public enum BattleControllerState
	{
		NONE,
		IDLE,
		PENDING,
		WAITING_FOR_PLAYERS,
		WORKING,
		FINISHED
	}
}

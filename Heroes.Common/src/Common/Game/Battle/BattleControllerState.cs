namespace Heroes.Common.Game.Battle
{
	/// <summary>
	/// Where a BattleController is in its life: players join while WAITING_FOR_PLAYERS, StartBattle
	/// makes it WORKING, and CheckFinish makes it FINISHED once a side is out. The client's windows
	/// call WORKING WaitingForMove and FINISHED Finished.
	/// </summary>
	public enum BattleControllerState
	{
		NONE,
		IDLE,
		WAITING_FOR_PLAYERS,
		WORKING,
		FINISHED,
		WaitingForMove = WORKING,
		Finished = FINISHED
	}
}

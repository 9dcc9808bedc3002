namespace Heroes.Common.Game.Battle
{
	/// <summary>
	/// One side's state in a battle. A side plays until it withdraws; a withdrawal without a paid
	/// price counts as a disconnect, and that side's army is killed at the finish.
	/// </summary>
	public enum GameState
	{
		Playing,
		Withdraw,
		WithdrawByDisconnect
	}
}

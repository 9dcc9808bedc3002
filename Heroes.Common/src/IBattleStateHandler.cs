/// <summary>
/// battle callback API
/// </summary>
public interface IBattleStateHandler
{
	void OnPrepareToBattle();

	void OnReadyToStartBattle();

	void OnFailedToStartBattle();
}

using System.Collections;
using Heroes.Common.Operations;

namespace Heroes.Common.Game.Battle
{
	/// <summary>
	/// What the BattleController tells its observer while it runs a command: the server applies
	/// damage at once (ServerBattleCallback), the client's battle window animates it. The
	/// IEnumerator methods run inside the controller's coroutine; null means nothing to wait for.
	/// </summary>
	public interface IBattleCallback
	{
		void BeginOfCmd(IOperation cmd);

		void EndOfCmd();

		void BeginOfTurn();

		IEnumerator RecieveDamage(DamageGroup damageGroup);

		void SpawnUnit(BattleCell destCell);

		IEnumerator SpellCastFailed(SpellCell srcCell, BattleCell destCell);
	}
}

/*
 * Callback that receives the BattleResults of a battle started through IGameContext.
 */
using Heroes.Common.Game.Battle;

namespace Heroes.Common.Game
{
	public delegate void BattleResultsDelegate(BattleResults results);
}

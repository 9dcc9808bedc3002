using System.Collections.Generic;
using Heroes.Common.Operations;

namespace Heroes.Common.Game.Battle
{
	/// <summary>
	/// How a BattleSimulator reaches the players of its battle: the host sends the operation as a
	/// BSON event to each listed player.
	/// </summary>
	public interface BattleSimulatorCallback
	{
		void BroadcastBsonEvent(IOperation e, IEnumerable<long> playerIds);
	}
}

/*
 * Reads and writes an army's cells by id, each holding a BuildQueueElem.
 */
using Heroes.Common.Game.Map;

namespace Heroes.Common.Game
{
	public interface IArmyContainer
	{
		int CellsCount { get; }
		BuildQueueElem GetCellData(int cellId);
		void SetCellData(int cellId, BuildQueueElem elem);
	}
}

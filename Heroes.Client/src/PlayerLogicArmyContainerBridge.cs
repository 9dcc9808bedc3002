/*
 * Exposes a PlayerLogic's cells as a read-only IArmyContainer.
 */
using Heroes.Common.Game.Map;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game;

class PlayerLogicArmyContainerBridge : IArmyContainer {
    private PlayerLogic _playerLogic;
	public PlayerLogicArmyContainerBridge(PlayerLogic playerLogic)
    {
        _playerLogic = playerLogic;
    }


    public int CellsCount
    {
        get { return _playerLogic.CellsCount; }
    }

    public BuildQueueElem GetCellData(int cellId)
    {
        var cell = _playerLogic.GetCell(cellId);
        // A living cell reports its unit with count 1 and a dead one count 0; a missing cell
        // yields a default element.
        if (cell != null) return new BuildQueueElem() { Item = cell.Unit, Count = (cell.Hp>0) ? 1:0 };
        else return new BuildQueueElem();
    }

    public void SetCellData(int cellId, BuildQueueElem cellData)
    {
        // Writes are rejected, because the view is read-only.
        throw new System.NotSupportedException();
    }

}

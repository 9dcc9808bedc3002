/*
 * Squad panel whose cells are prebuilt children named "Cell<n>", registered under the slot's own
 * id so that strict mapping binds each slot straight to its child. Slots without a matching child
 * get no cell, because CreateCellGraphics returns null. UpdateSlotsAvailability marks a cell
 * locked when the unit currently being dragged could not be moved into it.
 */
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Map;
using Heroes.Common.Balance;

public class ArmySquadPanel : ArmyPanel
{
	protected override void DoInit()
	{
		for (int cell = 0; cell < _armyContainer.CellsCount; cell++)
		{
			Transform t = this.transform.FindRec("Cell" + cell);
			if (t != null)
			{
				string icon = "slot_unit_empty";
				// Slots 0–4 and 15 upward show the tower empty icon, and 5–14 the unit icon.
				// Example: cell 4 shows a tower, cell 5 a unit, cell 15 a tower.
				if (cell >= 15 || cell < 5)
				{
					icon = "slot_tower_empty";
				}

				ArmyCell newCell = AddEmptyCell(t.gameObject, cell);
				newCell.EmptyCellIcon = icon;
			}
		}

		base.DoInit();
	}

	protected override GameObject CreateCellGraphics(int cell, BuildQueueElem cellData)
	{
		return null;
	}

	/// <summary>
	/// Does nothing until InitDragAndDrop has set ArmyInterface.
	/// </summary>
	public void UpdateSlotsAvailability()
	{
		if (ArmyInterface != null)
		{
			UpdateSlotsAvailabilityByType(ArmySlotType.Small);
		}
	}

	void UpdateSlotsAvailabilityByType(ArmySlotType slotType)
	{
		ArmyCell activeCell = null;
		// When nothing is being dragged, canMove stays true, so every cell is unlocked.
		if (DragItem.ActiveDragItem)
		{
			activeCell = DragItem.ActiveDragItem.GetComponent<ArmyCell>();
		}

		// Walks the balance slot list rather than the container. Slots without a cell in this
		// panel are skipped.
		foreach (var slot in Balance.ArmySlotsBalance.Cells)
		{
			BuildQueueElem cell = ArmyInterface.GetArmyContainer().GetCellData(slot.Id);
			ArmyCell armyCell = FindArmyCell(slot.Id);
			if (armyCell != null)
			{
				bool canMove = true;
				if (activeCell != null)
				{
					canMove = ArmyHelper.CanMoveUnit(
						activeCell.ParentArmyPanel.ArmyInterface, activeCell.CellId,
						armyCell.ParentArmyPanel.ArmyInterface, armyCell.CellId, armyCell.ParentArmyPanel.ArmyInterface.GetSlotCapacity());
				}
				armyCell.IsLocked = !canMove;
			}
		}
	}

	#region MonoBehaviour methods

	void Start()
	{
	}

	void Update()
	{
	}

	#endregion
}

/*
 * Reserve panel built on fixed, prebuilt slot graphics. It registers children "Cell0", "Cell1" and
 * so on in order until a name is missing, using each one's first child as the cell. The base
 * DoInit then packs the non-empty slots into these cells. CreateCellGraphics returns null, so
 * slots beyond the prebuilt cells get no cell.
 */
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Balance;

public class ArmyReservePanelFixed : ArmyPanel
{
	protected override void DoInit()
	{
		// Set before base.DoInit because CreateCell reads it. Non-empty slots then fill cells 0,
		// 1, 2… in slot order.
		StrictMapping = false;
		// The Small filter shows the unit empty-slot icon; any other filter shows the tower one.
		string icon = "slot_tower_empty";
		if (SlotTypeFilter == ArmySlotType.Small)
		{
			icon = "slot_unit_empty";
		}

		int cellId = 0;
		while (true)
		{
			Transform t = this.transform.FindRec("Cell" + cellId);
			if (t == null)
			{
				break;
			}

			ArmyCell cell = AddEmptyCell(t.GetChild(0).gameObject, cellId);
			cell.EmptyCellIcon = icon;

			cellId++;
		}
		
		base.DoInit();
	}

	protected override GameObject CreateCellGraphics(int cell, BuildQueueElem cellData)
	{
		return null;
	}

	#region MonoBehaviour methods

	void Awake()
	{	
	}

	void Update()
	{
	}

	#endregion
}

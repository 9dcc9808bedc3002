/*
 * Shows an army container as a set of ArmyCell components and moves units between cells by drag
 * and drop. Init stores the container, or a new ArmyReserve when given null, clears both maps and
 * calls DoInit. Subclasses override DoInit to register prebuilt cells through AddEmptyCell, then
 * call the base DoInit, which binds each container slot through CreateCell. _cellsRemapping maps
 * container slot ids to panel cell ids, and _cells maps panel ids to cells. Drops go through the
 * static OnDrop, which checks the move, performs it, and raises OnArmyChanged on the panels
 * involved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Game.Battle;
using Heroes.Common.Balance;

public abstract class ArmyPanel : MonoBehaviour
{
	/// <summary>
	/// OnDrop always passes 1 as count, whatever number of units the move shifts.
	/// </summary>
	public delegate void UnitMovedDelegate(ArmyCell srcCell, ArmyCell destCell, int count);

	/// <summary>
	/// Null until InitDragAndDrop sets it. OnDrop reads GetSlotCapacity from the destination
	/// panel's ArmyInterface and passes both panels' interfaces to CanMoveUnit.
	/// </summary>
	private IArmy _netComponent;

	protected IArmyContainer _armyContainer;

	private ArmyCell _selectedCell = null;


	/// <summary>
	/// Called only when no cell is registered yet at that panel id. Returning null means the slot
	/// gets no cell.
	/// </summary>
	protected abstract GameObject CreateCellGraphics(int cell, BuildQueueElem cellData);


	private ArmySlotType _slotTypeFilter = ArmySlotType.Any;

	/// <summary>
	/// When true a slot's panel id equals its slot id. When false, empty slots are skipped and
	/// non-empty ones are packed into the lowest free panel ids.
	/// </summary>
	private bool _strictMapping = true;


	/// <summary>
	/// Keyed by panel cell id, which can differ from the container slot id when mapping is not
	/// strict.
	/// </summary>
	private Dictionary<int, ArmyCell> _cells = new Dictionary<int, ArmyCell>();
	/// <summary>
	/// Container slot id to panel cell id, filled by CreateCell for every slot that passes the
	/// slot-type filter.
	/// </summary>
	private Dictionary<int, int> _cellsRemapping = new Dictionary<int, int>();
	


	protected ArmyPanel()
	{
	}

	public IArmy ArmyInterface
	{
		get { return _netComponent; }
	}

	public bool DragAndDropEnabled { get; set; }


	public event UnitMovedDelegate OnArmyChanged;


	public IEnumerable<ArmyCell> Cells
	{
		get { return _cells.Values; }
	}

	/// <summary>
	/// Takes a container slot id, not a panel id. Returns null when the slot was filtered out,
	/// skipped as empty, or got no graphics.
	/// </summary>
	public ArmyCell FindArmyCell(int cellId)
	{
		int newCellId;
		ArmyCell armyCell;
		if (_cellsRemapping.TryGetValue(cellId, out newCellId) && _cells.TryGetValue(newCellId, out armyCell))
		{
			return armyCell;
		}
		return null;
	}

	public ArmyCell SelectedCell
	{
		get { return _selectedCell; }
	}

	public ArmySlotType SlotTypeFilter
	{
		get { return _slotTypeFilter; }
		set { _slotTypeFilter = value; }
	}

	public bool ActivatedFilter { get; set; }

	public bool StrictMapping
	{
		get { return _strictMapping; }
		set { _strictMapping = value; }
	}

	public ICountToText TextTranslater { get; set; }

	public bool IsEnemy { get; set; }


	/// <summary>
	/// Picks the first empty slot whose balance type exactly equals slotType. CreateCell tests the
	/// filter as a bit mask, but this test is an exact match. If no slot qualifies, or the slot has
	/// no cell, the selection is cleared.
	/// </summary>
	public void SelectSuitableCell(ArmySlotType slotType)
	{
		for (int cell = 0; cell < _armyContainer.CellsCount; cell++)
		{
			if (Balance.ArmySlotsBalance.GetData(cell).Type == slotType)
			{
				if (_armyContainer.GetCellData(cell).Count == 0)
				{
					SelectCell(FindArmyCell(cell));
					return;
				}
			}
		}
		SelectCell(null);
	}

	public void SelectCell(ArmyCell cell)
	{
		// Unity's bool conversion of an Object is false for null and for destroyed objects.
		if (_selectedCell)
		{
			Utils.SetVisible(_selectedCell.gameObject, "Selection", false);
		}
		_selectedCell = cell;
		if (_selectedCell)
		{
			Utils.SetVisible(_selectedCell.gameObject, "Selection", true);
		}
	}


	public  void Init(IArmyContainer armyContainer)
	{
		if (armyContainer == null)
		{
			armyContainer = new ArmyReserve();
		}
		_armyContainer = armyContainer;

		// Both maps are cleared before DoInit so that a repeated Init does not hit duplicate-key
		// Add calls in AddEmptyCell and CreateCell.
		_cellsRemapping.Clear();
		_cells.Clear();
		DoInit();
	}

	protected virtual void DoInit()
	{
		for (int cellId = 0; cellId < _armyContainer.CellsCount; cellId++)
		{
			CreateCell(cellId);
		}
	}

	/// <summary>
	/// Adds drag support to the cells already registered. Cells added later get it in AddEmptyCell
	/// because DragAndDropEnabled is now true.
	/// </summary>
	public void InitDragAndDrop(IArmy netComponent)
	{
		_netComponent = netComponent;
		DragAndDropEnabled = true;

		foreach (ArmyCell cell in _cells.Values)
		{
			AddDragSupportToCell(cell);
		}
	}


	protected ArmyCell AddEmptyCell(GameObject cellObj, int cellObjId)
	{
		ArmyCell cell = cellObj.RequireComponent<ArmyCell>();
		// -1 marks the cell as not yet bound to a slot. CreateCell later calls Init again with the
		// real slot id.
		cell.Init(this, _armyContainer, -1);

		// Dictionary.Add throws if this panel id is already registered.
		_cells.Add(cellObjId, cell);

		if (DragAndDropEnabled)
		{
			AddDragSupportToCell(cell);
		}

		DropArea dropArea = cellObj.GetComponent<DropArea>();
		// Any DropArea already on the object is destroyed and replaced, so drops reach only this
		// panel's handler.
		Utils.Destroy(dropArea);

		dropArea = cellObj.AddComponent<DropArea>();
		dropArea.OnDropEvent += delegate(DragItem droppedItem)
		{
			// The dragged object may carry no ArmyCell. OnDrop then returns without doing
			// anything.
			OnDrop(droppedItem.GetComponent<ArmyCell>(), cell);
		};
		return cell;
	}




	private ArmyCell CreateCell(int cellId)
	{
		BuildQueueElem cellData = _armyContainer.GetCellData(cellId);

		// Only cells holding a Unit are filtered by slot type, so empty or non-unit slots always
		// pass.
		Unit unit = cellData.Item as Unit;
		if (unit != null && SlotTypeFilter != ArmySlotType.Any)
		{
			if ((unit.BalanceData.SlotType & SlotTypeFilter) == 0)
			{
				return null;
			}
		}

		int newCellID = cellId;
		if (!_strictMapping)
		{
			if (cellData.Count == 0)
				return null;

			// find free slot
			newCellID = _cellsRemapping.Count;
			for (int i = 0; i < _cellsRemapping.Count; ++i)
			{
				if (!_cellsRemapping.ContainsValue(i))
				{
					newCellID = i;
					break;
				}
			}
		}

		_cellsRemapping.Add(cellId, newCellID);

		ArmyCell cell = null;
		// Reuses a cell that the subclass DoInit already registered at this id. Only otherwise is
		// the subclass asked for new graphics.
		if (_cells.ContainsKey(newCellID))
		{
			cell = _cells[newCellID];
		}
		else
		{
			GameObject obj = CreateCellGraphics(newCellID, cellData);
			if (obj != null)
			{
				cell = AddEmptyCell(obj, newCellID);
			}
		}

		if (cell != null)
		{
			// Rebinds the cell to the real container slot and hides any leftover selection
			// highlight.
			cell.Init(this, _armyContainer, cellId);
			Utils.SetVisible(cell.gameObject, "Selection", false);
		}
		return cell;
	}


	private void AddDragSupportToCell(ArmyCell armyCell)
	{
		DragItem dragItem = armyCell.gameObject.RequireComponent<DragItem>();
		// Dragging is allowed only while enabled and when the cell holds a non-Pet Unit with count
		// above zero. For cells of an ArmyReserve, the unit type must also be unlocked in the
		// profile's unit upgrades.
		dragItem.CanStartDragging = delegate()
		{
			//Если драг выключен извне, или нету юнитов
			if (!DragAndDropEnabled)
				return false;

			var cellUnits = armyCell.CellData.Item as Unit;
			if(cellUnits != null && armyCell.ArmyContainer is ArmyReserve)
			{
				if (!GameManager.NetworkConnection.PrivateProfile.GetAvailableUnitsUpgrades()[cellUnits.BalanceData.Type].Unlocked)
					return false;
			}

			return (cellUnits != null)
				&& armyCell.CellData.Count > 0
				&& cellUnits.BalanceData.UnitType != UnitType.Pet;
		};
		dragItem.OnCreateDragObject = delegate()
		{
			// The drag visual is a copy of the cell's "Icon" child with centred anchors and the
			// icon's rendered size, placed beside the cell with the cell's scale.
			GameObject clonedObj = armyCell.transform.FindRec("Icon").gameObject;

			GameObject go = UnityEngine.Object.Instantiate(clonedObj);
			RectTransform rt = go.GetComponent<RectTransform>();

			rt.anchorMin = new Vector2(0.5f, 0.5f);
			rt.anchorMax = new Vector2(0.5f, 0.5f);
			rt.sizeDelta = clonedObj.GetComponent<RectTransform>().rect.size;

			go.transform.SetParent(armyCell.transform.parent, false);	// false передается чтобы локальная позиция и скейл не растягивались при переносе из одного родителя в другой
			go.transform.localScale = armyCell.transform.localScale;

			// положение
			Vector3 position = armyCell.gameObject.transform.position;
			// The copy sits at the cell's world position, shifted 10 units toward negative z.
			position.z -= 10;
			go.transform.position = position;

			return go;
		};
	}

	/// <summary>
	/// Rejects the drop when either cell is null, both cells are the same, the destination holds a
	/// Pet, CanMoveUnit refuses with the destination's slot capacity, or a reserve source holds a
	/// locked unit type. Only then does it move the units.
	/// </summary>
	public static void OnDrop(ArmyCell srcCell, ArmyCell destCell)
	{
		if (srcCell == null || destCell == null)
		{
			return;
		}

		if (srcCell == destCell)
			return;

		var srcUnits = srcCell.CellData.Item as Unit;
		var dstUnits = destCell.CellData.Item as Unit;
		if (dstUnits != null && dstUnits.BalanceData.UnitType == UnitType.Pet)
		{
			return;
		}

		if (!ArmyHelper.CanMoveUnit(srcCell.ParentArmyPanel.ArmyInterface, srcCell.CellId, destCell.ParentArmyPanel.ArmyInterface, destCell.CellId, destCell.ParentArmyPanel.ArmyInterface.GetSlotCapacity()))
		{
			return;
		}
		if (srcCell.ArmyContainer is ArmyReserve)
		{
			if (!GameManager.NetworkConnection.PrivateProfile.GetAvailableUnitsUpgrades()[srcUnits.BalanceData.Type].Unlocked)
				return;

		}
		ArmyHelper.MoveUnit(srcCell.ArmyContainer, srcCell.CellId, destCell.ArmyContainer, destCell.CellId, destCell.ParentArmyPanel.ArmyInterface.GetSlotCapacity());

		// The destination panel is notified first. The source panel is notified only when it is a
		// different panel, so a move within one panel raises the event once.
		if (destCell.ParentArmyPanel.OnArmyChanged != null)
		{
			destCell.ParentArmyPanel.OnArmyChanged(srcCell, destCell, 1);
		}

		if ((srcCell.ParentArmyPanel != destCell.ParentArmyPanel)
			&& srcCell.ParentArmyPanel.OnArmyChanged != null)
			srcCell.ParentArmyPanel.OnArmyChanged(srcCell, destCell, 1);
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

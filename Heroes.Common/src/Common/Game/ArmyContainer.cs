/*
 * Holds army units as a list of cells, each a BuildQueueElem pairing an item with a count.
 * ArmyContainerBase provides cell access, per-unit counting and removal on top of the serialized
 * _data list. ArmyReserve is a growable list that merges units of one kind into one cell.
 * ArmySquad keeps one cell per slot of the balance army grid and maps cell ids to grid coordinates
 * for neighbour lookups. Counting and removal go through GetCellData and the virtual SetCellData,
 * so each subclass's storage rules apply to them.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using System.Linq;
using System.Runtime.Serialization;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;
using MathLib;

namespace Heroes.Common.Game
{
    public class ArmyContainerBase : IArmyContainer
    {
        public ArmyContainerBase()
        {
            _data = new List<BuildQueueElem>();
        }

        public ArmyContainerBase(int capacity)
        {
            _data = new List<BuildQueueElem>(capacity);
        }

        /// <summary>
        /// Replaces this container's cells with the other's elements, so afterwards the cell count
        /// matches other's, even for an ArmySquad, whose size normally comes from balance data.
        /// </summary>
        public void CopyFrom(ArmyContainerBase other)
        {
            _data.Clear();
            _data.AddRange(other._data);
        }

        /// <summary>
        /// Creates an instance of the runtime type through its parameterless constructor, then
        /// overwrites its cells with CopyFrom. ArmySquad's own Clone only hides this one, so a call
        /// made through an ArmyContainerBase reference lands here.
        /// </summary>
        public ArmyContainerBase Clone()
        {
            ArmyContainerBase res = (ArmyContainerBase) Activator.CreateInstance(GetType());
            res.CopyFrom(this);
            return res;
        }

        /// <summary>
        /// Walks only this container's cells and compares them by position with other's. Counts
        /// must match, and items are compared only when the count is positive, so two empty cells
        /// with different leftover items count as equal.
        /// </summary>
        public bool IsEqual(ArmyContainerBase other)
        {
            for (int i = 0; i < _data.Count; ++i)
            {
                if (_data[i].Count != other._data[i].Count)
                    return false;
                if (_data[i].Count > 0 && _data[i].Item != other._data[i].Item)
                    return false;
            }
            return true;
        }

        public BuildQueueElem GetCellData(int cellId)
        {
            // Out-of-range ids, including the -1 that ArmySquad.GetCellId returns for off-grid
            // coordinates, read as a default empty element instead of throwing.
            if (cellId < 0 || cellId >= _data.Count)
                return new BuildQueueElem();
            return _data[cellId];
        }

        public virtual void SetCellData(int cellId, BuildQueueElem cellData)
        {
            // Writes by index with no bounds handling. ArmyReserve grows the list first, and
            // ArmySquad relies on its list being sized to the balance grid.
            _data[cellId] = cellData;
        }

        public virtual ArmySlotType GetCellType(int cellId)
        {
            return ArmySlotType.Any;
        }

        public int CellsCount
        {
            get
            {
                return _data.Count;
            }
        }

        /// <summary>
        /// Takes units from matching cells in cell order until count is removed. If the container
        /// holds fewer units, every matching cell is drained and the shortfall is ignored. Example:
        /// cells of 3 and 5 with a request for 4 end as 0 and 4. Drained cells keep their item with
        /// count 0.
        /// </summary>
        public void RemoveUnitFromArmy(Unit unit, int count)
        {
            if (count < 0)
                throw new Exception("count < 0");
            int remaining = count;
            for (int id = 0; id < CellsCount; ++id)
            {
                var cellData = GetCellData(id);
                if (cellData.Item == unit && cellData.Count >= 0)
                {
                    int res = System.Math.Min(remaining, cellData.Count);
                    remaining -= res;
                    SetCellData(id, new BuildQueueElem { Item = cellData.Item, Count = cellData.Count - res });
                    if (remaining == 0)
                        break;
                }
            }
        }

        /// <summary>
        /// Sums over every cell whose item equals unit, so a unit split across several cells is
        /// counted in full.
        /// </summary>
        public int GetUnitCount(Unit unit)
        {
            int res = 0;
            for (int id = 0; id < CellsCount; ++id)
            {
                BuildQueueElem cellData = GetCellData(id);
                if (cellData.Item == unit)
                    res += cellData.Count;
            }
            return res;
        }

        /// <summary>
        /// Cells with no item are skipped whatever their count.
        /// </summary>
        public int GetUnitsCount()
        {
            int res = 0;
            for (int id = 0; id < CellsCount; ++id)
            {
                BuildQueueElem cellData = GetCellData(id);
                if (cellData.Item != null)
                    res += cellData.Count;
            }
            return res;
        }

        [JsonProperty("data")]
        protected List<BuildQueueElem> _data;
    }

    public class ArmyReserve : ArmyContainerBase
    {
        public override void SetCellData(int cellId, BuildQueueElem cellData)
        {
            // Pads with empty elements so that cellId becomes the last index. Example: with 3
            // cells and cellId 5, it appends 5 - 3 + 1 = 3 cells, indexes 3 to 5, before index 5
            // is written.
            if (cellId >= _data.Count)
                _data.AddRange(Enumerable.Repeat(new BuildQueueElem(), cellId - _data.Count + 1));
            base.SetCellData(cellId, cellData);
        }

        /// <summary>
        /// Adds count to the first cell already holding this unit, even one drained to 0, and stops
        /// there. Otherwise it appends a new cell. A count of 0 for an absent unit leaves the
        /// container unchanged.
        /// </summary>
        public void AddUnitToArmy(Unit unit, int count)
        {
            if (count < 0)
                throw new Exception("count < 0");
            for (int id = 0; id < CellsCount; ++id)
            {
                var cellData = GetCellData(id);
                if (cellData.Item == unit && cellData.Count >= 0)
                {
                    SetCellData(id, new BuildQueueElem { Item = cellData.Item, Count = cellData.Count + count });
                    return;
                }
            }
            if (count > 0)
                SetCellData(CellsCount, new BuildQueueElem { Item = unit, Count = count });
        }

        public void CleanEmptyCells()
        {
            // Steps the index back after each removal so the element shifted into the freed
            // position is checked too. Without that step, the second of two adjacent empty cells
            // would stay in place.
            for (int id = 0; id < CellsCount; ++id)
                if (GetCellData(id).Count == 0)
                {
                    _data.RemoveAt(id);
                    id--;
                }
        }
    }

    /// <summary>
    /// Army laid out on the balance slot grid. After construction or deserialization the list has
    /// one entry per slot, and cell ids are balance slot ids.
    /// </summary>
    public class ArmySquad : ArmyContainerBase
    {
        public ArmySquad()
        {
            EnsureSize();
        }

        private ArmySquad(int capacity)
            : base(capacity)
        {
            EnsureSize();
        }

        /// <summary>
        /// Places each element at its SlotId. Slot ids must lie inside the grid because the list is
        /// not grown, and a later element with the same slot overwrites an earlier one.
        /// </summary>
        public ArmySquad(List<ArmyElement> elements)
        {
            EnsureSize();
            foreach (var armyElem in elements)
            {
                var unit = new Unit(armyElem.ItemEdid);
                SetCellData(armyElem.SlotId, new BuildQueueElem { Item = unit, Count = armyElem.Count });
            }
        }

        public override void SetCellData(int cellId, BuildQueueElem cellData)
        {
            base.SetCellData(cellId, cellData);
        }

        public override ArmySlotType GetCellType(int cellId)
        {
            return Balance.Balance.ArmySlotsBalance.GetData(cellId).Type;
        }

        /// <summary>
        /// Copies cell by cell into a squad already sized by EnsureSize, keeping the balance grid
        /// size.
        /// </summary>
        public ArmySquad Clone()
        {
            ArmySquad res = new ArmySquad(_data.Count);
            for (int i = 0; i < _data.Count; ++i)
                res.SetCellData(i, GetCellData(i));
            return res;
        }

        public static Vector2di GetCellCoord(int cellId)
        {
            var cellData = Balance.Balance.ArmySlotsBalance.GetData(cellId);
            return new Vector2di(cellData.X, cellData.Y);
        }

        /// Not valid cells are those, which come outside of army boundaries. It coud be used to check boundaries.
        /// Such cells don't exist in balance data, thus they will get -1.
        public static int GetCellId(Vector2di coord)
        {
            var cellData = Balance.Balance.ArmySlotsBalance.GetData(coord);

            if (cellData == null)
                return -1;

            return cellData.Id;
        }

        /// <summary>
        /// Coordinates outside the grid yield a default empty element, so callers can probe
        /// neighbours without bounds checks.
        /// </summary>
        public BuildQueueElem GetCellData(Vector2di coord)
        {
            int cellId = GetCellId(coord);
            if (cellId == -1)
                return new BuildQueueElem();
            return GetCellData(cellId);
        }

        /// <summary>
        /// Returns neighbour ids in the order up, down, right, left, leaving out offsets that fall
        /// outside the grid, so a slot on the grid's edge yields fewer than four.
        /// </summary>
        public static List<int> GetNearCells(int cellId)
        {
            Vector2di coord = GetCellCoord(cellId);

            List<int> res = new List<int>(4);

            int up = GetCellId(coord + new Vector2di(0, 1));
            if (up != -1)
                res.Add(up);

            int down = GetCellId(coord + new Vector2di(0, -1));
            if (down != -1)
                res.Add(down);

            int right = GetCellId(coord + new Vector2di(1, 0));
            if (right != -1)
                res.Add(right);

            int left = GetCellId(coord + new Vector2di(-1, 0));
            if (left != -1)
                res.Add(left);

            return res;
        }

        /// <summary>
        /// Appends the diagonal offsets (-1,-1), (1,1), (-1,1), (1,-1) in that order to
        /// GetNearCells' result, again dropping off-grid ones.
        /// </summary>
        public static List<int> GetNearCellsWithDiagonal(int cellId)
        {
            Vector2di coord = GetCellCoord(cellId);

            List<int> res = GetNearCells(cellId);

            int upLeft = GetCellId(coord + new Vector2di(-1, -1));
            if (upLeft != -1)
                res.Add(upLeft);

            int downRight = GetCellId(coord + new Vector2di(1, 1));
            if (downRight != -1)
                res.Add(downRight);

            int upRight = GetCellId(coord + new Vector2di(-1, 1));
            if (upRight != -1)
                res.Add(upRight);

            int downLeft = GetCellId(coord + new Vector2di(1, -1));
            if (downLeft != -1)
                res.Add(downLeft);

            return res;
        }

		public bool IsEmpty()
		{
			for (int i = 0; i < CellsCount; ++i)
			{
				var cellData = GetCellData(i);
				if (cellData.Item as Unit != null && cellData.Count > 0)
					return false;
			}
			return true;
		}

        /// <summary>
        /// Resizing after deserialization keeps one cell per slot when the saved data was written
        /// for a grid of another size.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            EnsureSize();
        }

        /// <summary>
        /// A list longer than the grid is emptied and refilled, so all its units are dropped rather
        /// than truncated. Example: 10 saved cells against 8 slots give 8 empty cells, while 6
        /// saved cells keep their contents and gain 2 empty ones.
        /// </summary>
        private void EnsureSize()
        {
            int toAdd = Balance.Balance.ArmySlotsBalance.Cells.Count - _data.Count;
            if (toAdd < 0)
            {
                _data.Clear();
                toAdd = Balance.Balance.ArmySlotsBalance.Cells.Count - _data.Count;
            }
            if (toAdd > 0)
                _data.AddRange(Enumerable.Repeat(new BuildQueueElem(), toAdd));
        }
    }
}

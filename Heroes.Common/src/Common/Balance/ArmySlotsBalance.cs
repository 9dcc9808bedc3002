/*
 * Holds the army slot layout read from the JSON "data" list and turns it into lookups: slot by id,
 * slot by (x, y) cell, and cached neighbour id lists per slot. BuildSelfIndex must run after the
 * list is loaded and before any lookup. Until then every getter returns null because the
 * dictionaries are empty. Neighbour lists are not computed from the coordinates here; they come
 * from ArmySquad once per slot id and are stored as given.
 */
using System.Collections.Generic;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using MathLib;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class ArmySlotsBalance : IBalanceDataContainer
    {
        /// <summary>
        /// One slot record; Pos is built fresh from X and Y on each read.
        /// </summary>
        public class Data
        {
            [JsonProperty("edid")]
            public string Edid { get; set; }

            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("type")]
            public ArmySlotType Type { get; set; }

            [JsonProperty("x")]
            public int X { get; set; }

            [JsonProperty("y")]
            public int Y { get; set; }

            public Vector2di Pos
            {
                get { return new Vector2di(X, Y); }
            }
        }

        [JsonProperty("data")]
        private List<Data> _data = new List<Data>();

        [JsonIgnore]
        private Dictionary<int, Data> _dict = new Dictionary<int, Data>();

        [JsonIgnore]
        private Dictionary<Vector2di, Data> _indexByCoord = new Dictionary<Vector2di, Data>();

        private Dictionary<int, List<int>> _nearCellsIndex = new Dictionary<int, List<int>>();
        private Dictionary<int, List<int>> _nearCellsWithDiagonalIndex = new Dictionary<int, List<int>>();

        public ArmySlotsBalance()
        {
        }

        /// <summary>
        /// An unknown id makes the dictionary throw; the catch turns that into a null result.
        /// </summary>
        public Data GetData(int id)
        {
            try
            {
                return _dict[id];
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when no slot sits at that exact cell.
        /// </summary>
        public Data GetData(Vector2di coord)
        {
            Data result;
            if (_indexByCoord.TryGetValue(coord, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Hands back the list instance stored in the index, so callers share it; null for an id
        /// that was not indexed.
        /// </summary>
        public List<int> GetNearCells(int slotId)
        {
            List<int> result = null;
            if (_nearCellsIndex.TryGetValue(slotId, out result))
                return result;
            return null;
        }

        public List<int> GetNearCellsWithDiagonal(int slotId)
        {
            List<int> result = null;
            if (_nearCellsWithDiagonalIndex.TryGetValue(slotId, out result))
                return result;
            return null;
        }

        public List<Data> Cells
        {
            get { return _data; }
        }

        /// <summary>
        /// These three ids are constants and are not checked against the loaded slot list.
        /// </summary>
        public int LeftFortificationCellId
        {
            get { return 15; }
        }

        public int RightFortificationCellId
        {
            get { return 16; }
        }

        public int GateCellId
        {
            get { return 2; }
        }

        public void BeforeSave()
        {
        }

        public void AfterLoad(BalanceDataIndex dataIndex)
        {
        }

        /// <summary>
        /// Clearing first lets the index be rebuilt after reload. Add throws on a repeated id or a
        /// repeated (x, y) pair, so ids and cells must each be unique. The neighbour maps use
        /// indexer assignment, which overwrites existing entries rather than throwing.
        /// </summary>
        public void BuildSelfIndex()
        {
            _dict.Clear();
            _indexByCoord.Clear();

            foreach (var i in _data)
            {
                _dict.Add(i.Id, i);
                _indexByCoord.Add(new Vector2di(i.X, i.Y), i);
            }

            foreach (var slots in _data)
            {
                _nearCellsIndex[slots.Id] = ArmySquad.GetNearCells(slots.Id);
            }

            foreach (var slots in _data)
            {
                _nearCellsWithDiagonalIndex[slots.Id] = ArmySquad.GetNearCellsWithDiagonal(slots.Id);
            }
        }
    }
}

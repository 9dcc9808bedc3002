/*
 * Holds unit balance data by type and level, together with turn settings and a display order.
 * BuildSelfIndex runs after the base index: it sums the estimated power of each type's top level,
 * counts distinct types and builds id sets per AI unit type, which IsUnitOfType reads.
 * GetSortOrder is a comparison that sorts units by kind, magic school and configured order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game;

namespace Heroes.Common.Balance
{
    public class UnitsBalanceDataCollection : GenericBalanceHolderWithLevel<UnitBalanceData>
    {
        /// <summary>
        /// List position i holds the unit ids for AiKnownUnitTypes value i; the list is null until
        /// BuildSelfIndex runs.
        /// </summary>
        private List<HashSet<int>>_aiUnitIndex;

        public string WallName { get { return "wall"; } }
        public string TowerName { get { return "tower"; } }
        public string GateName { get { return "gate"; } }
        public string PeasantName { get { return "peasant"; } }
        public string RamName { get { return "ram"; } }
        public string SpyName { get { return "spy"; } }

        [JsonProperty("holdTurnIncomingDamageModifier")]
        public decimal HoldTurnShield { get; set; }

        [JsonProperty("timePerTurn")]
        public Time TimePerTurn { get; set; }

        [JsonProperty("unitsSortOrder")]
        public List<string> UnitsSortOrder { get; set; }

        public int MaximumEstimatedPowerSum
        {
            get;
            set;
        }

        public int UniqueUnits
        {
            get;
            set;
        }

        public bool IsUnitOfType(UnitBalanceData unit, AiKnownUnitTypes type)
        {
            return _aiUnitIndex[(int)type].Contains(unit.Id);
        }

        /// <summary>
        /// Units with different UnitType values sort by that type. Spells then sort by magic school
        /// and school level. Other units sort by their position in UnitsSortOrder, with unlisted
        /// types last and equal to each other, e.g. swordsman before archer before any unlisted
        /// type.
        /// </summary>
        public int GetSortOrder(UnitBalanceData left, UnitBalanceData right)
        {
            int result;

            result = left.UnitType.CompareTo(right.UnitType);
            if (result != 0)
            {
                return result;
            }

            if (left.UnitType == UnitType.Spell)
            {
                result = left.MagicSchool.CompareTo(right.MagicSchool);
                if (result != 0)
                {
                    return result;
                }

                result = left.MagicSchoolLevel.CompareTo(right.MagicSchoolLevel);
                return result;
            }
            else
            {
                int leftIndex = UnitsSortOrder.IndexOf(left.Type);
                int rightIndex = UnitsSortOrder.IndexOf(right.Type);

                if (leftIndex == -1) leftIndex = int.MaxValue;
                if (rightIndex == -1) rightIndex = int.MaxValue;

                return leftIndex.CompareTo(rightIndex);
            }
        }

        public UnitsBalanceDataCollection()
        {
            // These values remain when the JSON does not set the fields.
            HoldTurnShield = 0.5M;
            TimePerTurn = Time.FromSeconds(30);
            UnitsSortOrder = new List<string>(); UnitsSortOrder.Add("swordsman"); UnitsSortOrder.Add("archer");
        }

        public override void BuildSelfIndex()
        {
            base.BuildSelfIndex();

            MaximumEstimatedPowerSum = 0;

            HashSet<string> uniqueUnitsHashSet = new HashSet<string>();
            foreach (var x in Data)
            {
                // Compares by reference with the entry that GetMaxLevel returns, so each type adds
                // exactly one power value, that of its top level.
                if (x == this.GetMaxLevel(x.Type))
                {
                    MaximumEstimatedPowerSum += x.EstimatedPower;
                }

                uniqueUnitsHashSet.Add(x.Type);
            }
            UniqueUnits = uniqueUnitsHashSet.Count;

            _aiUnitIndex = new List<HashSet<int>>();
            for (int i = 0; i < Enum.GetNames(typeof(AiKnownUnitTypes)).Length; ++i)
            {
                HashSet<int> unitIndex = new HashSet<int>();
                // The enum value's name is used as the unit type string to look up.
                FillIndex(ref unitIndex, ((AiKnownUnitTypes)i).ToString());
                _aiUnitIndex.Add(unitIndex);
            }
        }

        private void FillIndex(ref HashSet<int> index, string type)
        {
            // Replaces the caller's set with a new one through ref.
            index = new HashSet<int>();
            // Walks levels 1, 2 and so on until GetData returns null, up to level 99, and collects
            // each level's id; a type with no level 1 entry throws.
            for (int i = 1/* 0 is NOT A LEVEL! */; i < 100; ++i)
            {
                UnitBalanceData data = this.GetData(type, i);
                if (data == null) break;
                index.Add(data.Id);
            }

            if (index.Count == 0)
            {
                throw new Exception("something wrong with ai unit index");
            }
        }
    }
}

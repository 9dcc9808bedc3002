/*
 * Holds the levels of every map object type and adds lookups on top of them. It finds the highest
 * level a townhall level permits. It maps PvP bet ids to arena levels. It also orders object types
 * by a configured list.
 */
using System.Collections.Generic;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class MapObjectsCommonBalance : GenericBalanceHolderWithLevel<MapObjectData>
    {
        [JsonProperty("mapObjectsSortOrder")]
        public List<string> MapObjectsSortOrder { get; set; }

        public MapObjectsCommonBalance()
        {
            MapObjectsSortOrder = new List<string>();
        }

        public MapObjectData GetMaxAvailableLevel(string type, int townHallLevel)
        {
            // Example: levels 1, 2 and 3 requiring townhall 1, 3 and 5, with townHallLevel 4, stop
            // at level 3 and return level 2.
            int level = 1;

            MapObjectData result = null;
            while (true)
            {
                MapObjectData data = GetData(type, level);
                if (data == null || data.RequiredTownhallLevel > townHallLevel)
                    break;
                result = data;
                level++;
            }

            if (result == null)
                result = GetData(type, 0);

            return result;
        }

        public OnlinePvpBet GetOnlinePvpBetById(int id)
        {
            // Bet ids are zero-based and arena levels start at 1, so bet 0 lives on arena level 1.
            MapObjectData mob = GetData("arena", id + 1);
            if (mob != null)
                return mob.OnlinePvpBet;
            return null;
        }

        public int GetOnlinePvpBetMaxAvailable(PrivateProfile privateProfile)
        {
            // The arena's own level minus one is the highest bet id it reaches.
            return privateProfile.MapManager.Arena.GetComponent<TypeLevelComponent>().BalanceData.Level - 1; //levels is id + 1
        }

        public int GetOnlinePvpBetCount()
        {
            // The arena's top level equals the number of bet ids, since id n uses level n + 1.
            return GetMaxLevel("arena").Level;
        }

        /// <summary>
        /// Comparison for sorting: types missing from MapObjectsSortOrder get int.MaxValue and sort
        /// after every listed type.
        /// </summary>
        public int GetSortOrder(MapObjectData left, MapObjectData right)
        {
            int leftIndex = MapObjectsSortOrder.IndexOf(left.Type);
            int rightIndex = MapObjectsSortOrder.IndexOf(right.Type);
            if (leftIndex == -1)
                leftIndex = int.MaxValue;
            if (rightIndex == -1)
                rightIndex = int.MaxValue;

            return leftIndex.CompareTo(rightIndex);
        }
    }
}

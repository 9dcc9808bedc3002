/*
 * PveMap indexes a map's points and, after the base index is built, records for each point the
 * points whose NextPoints name it. PveMapState keeps one player's completed point ids, the only
 * serialized data. From these and the parent index it works out whether a point is completed,
 * available or locked. Initialize must bind it to its map before use. PveMapsStates keeps one
 * state per map, indexed by map id. Its Initialize adds states until the count matches the balance
 * and binds each state.
 */
using System.Collections.Generic;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
	public class PveMap : GenericBalanceHolder<PveMapPoint>
	{
		public int MapId { get; set; }
		public string SceneName { get; set; }
		/// <summary>
		/// Stays null until BuildSelfIndex runs, so GetParentIndex throws before that.
		/// </summary>
		private Dictionary<int, List<PveMapPoint>> _parentIndex;

        public List<PveMapPoint> GetParentIndex(int pointId)
        {
            List<PveMapPoint> result;
            // A null result means no point lists this one as a next point.
            if (_parentIndex.TryGetValue(pointId, out result))
                return result;
            return null;
        }

		public override void BuildSelfIndex()
		{
			base.BuildSelfIndex();
			_parentIndex = new Dictionary<int, List<PveMapPoint>>();
			foreach (var datum in Data)
			{
			    if (datum.NextPoints != null)
			    {
			        // Each edid is resolved by a linear scan of all points, so index building
			        // takes time proportional to points times points times next-point names.
			        foreach (string nextPoint in datum.NextPoints)
			        {
			            PveMapPoint nextData = null;
			            foreach (var data in Data)
			            {
			                if (data.GetEdid() == nextPoint)
			                {
			                    nextData = data;
			                    break;
			                }
			            }
			            if (nextData != null)
			            {
			                List<PveMapPoint> points;
			                if (!_parentIndex.TryGetValue(nextData.GetId(), out points))
			                {
			                    points = new List<PveMapPoint>();
			                    _parentIndex.Add(nextData.GetId(), points);
			                }
			                // A point that names the same target twice is added to its parent list
			                // twice.
			                points.Add(datum);
			            }
			        }
			    }
			}
		}
	}

	public class PveMapState
	{
	    /// <summary>
	    /// Neither field is serialized; Initialize must set both after loading.
	    /// </summary>
	    private PveMapsStates _states;
	    private PveMap _balanceMap;

	    [JsonProperty]
	    private List<int> _completedPoints;

	    public PveMap BalanceData
	    {
	        get { return _balanceMap; }
	    }

	    public void Initialize(PveMapsStates states, PveMap balanceMap)
	    {
	        // A freshly created state has no completed list, while a loaded one keeps its saved
	        // ids.
	        if (_completedPoints == null)
	            _completedPoints = new List<int>();
	        _balanceMap = balanceMap;
	        _states = states;
	    }

	    public PveMapPoint GetPointBalance(int pointId)
	    {
	        return _balanceMap.GetData(pointId);
	    }

	    /// <summary>
	    /// Example: point B is reached from A and C; B is available once either A or C is
	    /// completed, and locked while both are not.
	    /// </summary>
	    public PointState GetPointState(int pointId)
	    {
	        if (_completedPoints.Contains(pointId))
	            return PointState.Completed;

	        var parent = _balanceMap.GetParentIndex(pointId);
	        // Points that nothing leads to, such as starting points, are always available unless
	        // completed.
	        if (parent == null)
	            return PointState.Available;

	        foreach (var pveMapPoint in parent)
	        {
	            if (_completedPoints.Contains(pveMapPoint.GetId()))
	                return PointState.Available;
	        }
	        return PointState.NotAvailable;
	    }

	    public bool IsCompleted()
	    {
	        foreach (int id in _completedPoints)
	        {
	            PveMapPoint pvePoint = _balanceMap.GetData(id);
	            if (pvePoint.IsFinal)
	                return true;
	        }
	        return false;
	    }

        public void CompletePoint(int pointId)
        {
	        // Keeps the list free of duplicates when a point is replayed.
	        if (!_completedPoints.Contains(pointId))
	            _completedPoints.Add(pointId);

            // Completing a final point makes every territory-map object whose Zone belongs to this
            // map call Owner.Take.
            if (GetPointBalance(pointId).IsFinal)
            {
                var pveMapObjects = _states.PrivateProfile.MapManager.TerritoryMap.NetManager.NetObjects;
                foreach (var mapObject in pveMapObjects)
                {
                    var zone = mapObject.GetComponent<Zone>();
                    if (zone != null && zone.BalanceData.MapId == this._balanceMap.MapId)
                        zone.Owner.Take();
                }
            }
        }
	}

	public class PveMapsStates 
	{
		[JsonProperty]
		private List<PveMapState> _pveMaps;

	    public PrivateProfile PrivateProfile { get; private set; }

	    public PveMapState GetPveMapState(int mapId)
		{
			// The list position is the map id, matching the order used in Initialize.
			return _pveMaps[mapId];
		}

        public void Initialize(PrivateProfile privateProfile)
	    {
	        PrivateProfile = privateProfile;
	        if (_pveMaps == null)
                _pveMaps = new List<PveMapState>();
            // Example: the balance defines 5 maps and the saved profile has 3 states, so 2 empty
            // states are added. States beyond the balance count are kept.
            int count = Balance.GetPveMapBalanceCount() - _pveMaps.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    _pveMaps.Add(new PveMapState());
                }
            }
            for (int i = 0; i < _pveMaps.Count; i++)
            {
                _pveMaps[i].Initialize(this, Balance.GetPveMapBalance(i));
            }
		}
	}
}

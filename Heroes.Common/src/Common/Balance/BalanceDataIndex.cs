/*
 * Keeps balance records in a list with two lookup dictionaries, one keyed by integer id and one by
 * edid string. Records added before BuildIndex are only listed. BuildIndex sets _lastId to the
 * highest id and indexes every record. From then on, Add indexes each new record at once.
 * AddToIndex gives a fresh id to any record whose id is zero or already taken by another record,
 * so indexed ids stay unique.
 */
using System.Collections.Generic;
using System.Linq;

namespace Heroes.Common.Balance
{
	public class BalanceDataIndex
	{
		private List<IBalanceData> _data = new List<IBalanceData>();

		//index by id
		private Dictionary<int, IBalanceData> _idIndex = new Dictionary<int, IBalanceData>();

		//index by edid
		private Dictionary<string, IBalanceData> _edidIndex = new Dictionary<string, IBalanceData>();

		private int _lastId = 0;

		#region Public members

		public IEnumerable<IBalanceData> Data
		{
			get { return _data; }
		}

		public IBalanceData GetData(int id)
		{
			IBalanceData result;
			if (_idIndex.TryGetValue(id, out result))
				return result;
			return null;
		}

		public IBalanceData GetData(string id)
		{
			IBalanceData result;
			if (_edidIndex.TryGetValue(id, out result))
				return result;
			return null;
		}

		public void Remove(IBalanceData balanceData)
		{
			_data.Remove(balanceData);
			_idIndex.Remove(balanceData.GetId());
			_edidIndex.Remove(balanceData.GetEdid());
		}

		public void Add(IBalanceData balanceData)
		{
			_data.Add(balanceData);
			// A nonzero _lastId marks that BuildIndex has run; before that, records are only
			// listed and are indexed later by BuildIndex.
			if (_lastId != 0)
                AddToIndex(balanceData);
		}

		public int NextIndex()
		{
		    // Pre-increments, so with _lastId 7 the caller gets 8 and later reassigned ids start
		    // at 9.
		    return ++_lastId;
		}

		public void BuildIndex()
		{
			// Max throws InvalidOperationException when no records were added.
			_lastId = _data.Select(x => x.GetId()).Max();
			foreach (var balanceData in _data)
			{
				AddToIndex(balanceData);
			}
		}

		#endregion

		#region Private members

		private void AddToIndex(IBalanceData balanceData)
		{
			IBalanceData conflictingBalanceData;
			// Example: two records both carry id 3 and _lastId is 3; the second one reaches this
			// check, finds the first, and is renumbered to 4.
			if (_idIndex.TryGetValue(balanceData.GetId(), out conflictingBalanceData) && balanceData != conflictingBalanceData)
				balanceData.SetId(++_lastId);

			if (balanceData.GetId() == 0)
				balanceData.SetId(++_lastId);

			if (balanceData.GetId() > _lastId)
				_lastId = balanceData.GetId();

			// Removing first lets the same record be indexed again without Dictionary.Add throwing
			// on the existing key.
			_idIndex.Remove(balanceData.GetId());
			_idIndex.Add(balanceData.GetId(), balanceData);

			_edidIndex.Remove(balanceData.GetEdid());
			_edidIndex.Add(balanceData.GetEdid(), balanceData);
		}

		#endregion
	}
}

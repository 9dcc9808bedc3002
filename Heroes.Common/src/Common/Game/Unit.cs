/*
 * Unit item identified by a balance id and an edid. Its UnitBalanceData is looked up in the units
 * balance by edid, id, or type and level, or passed in directly. After JSON deserialization the
 * data is resolved again, first by id and then by edid, and both fields are refreshed from it.
 * Equality compares ids only, so units with the same id are equal whatever their edid.
 */
using System.Runtime.Serialization;
using Heroes.Common.Balance;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game
{
	public class Unit : Item
	{
		[JsonProperty("edid")]
		private string _edid;

		[JsonProperty("id")]
		private int _id;

		private UnitBalanceData _balanceData;

		public Unit() 
		{
		}

		public Unit(string edid)
		{
			_edid = edid;
			_balanceData = Balance.Balance.UnitsBalance.GetData(edid);
			_id = _balanceData.Id;
		}

		public Unit(int id)
		{
			_id = id;
			_balanceData = Balance.Balance.UnitsBalance.GetData(id);
			_edid = _balanceData.Edid;
		}

		public Unit(string type, int level)
		{
			_balanceData = Balance.Balance.UnitsBalance.GetData(type, level);
			if (_balanceData != null)
			{
				_edid = _balanceData.Edid;
				_id = _balanceData.Id;
			}
			else
			{
				// With no balance entry, the edid is built as type_level ("archer" and 2 give
				// "archer_2") and the id stays 0.
				_edid = type + "_" + level;
			}
		}

		public Unit(UnitBalanceData balanceData)
		{
			_balanceData = balanceData;
			_edid = _balanceData.Edid;
			_id = _balanceData.Id;
		}

		/// <summary>
		/// Reads the balance entry when one was found, and falls back to _edid otherwise.
		/// </summary>
		public string Edid
		{
			get
			{
				return _balanceData != null ? _balanceData.Edid : _edid;
			}
		}

		public UnitBalanceData BalanceData
		{
			get
			{
				return _balanceData;
			}
		}

		public override int GetHashCode()
		{
			return _id.GetHashCode() ^ GetType().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			Unit other = obj as Unit;
			return other != null && other._id == _id;
		}

		public override string ToString()
		{
			return Edid;
		}

		public override string GetIcon()
		{
			return Edid;
		}

		public override string GetName()
		{
			// Requires balance data; a unit built from an unknown type and level has none.
			return "unit_" + _balanceData.Type + "_name";
		}

		public override ItemStorage GetBuyPrice()
		{
			return _balanceData.BuildPrice;
		}

		public override Common.NetworkFramework.Time GetBuyTime()
		{
			return _balanceData.BuildTime;
		}

		[OnDeserialized]
		internal void OnDeserializedMethod(StreamingContext context)
		{
			// The id is tried first, and the edid is the fallback when the id no longer resolves.
			_balanceData = Balance.Balance.UnitsBalance.GetData(_id);
			if (_balanceData == null && !string.IsNullOrEmpty(_edid))
			{
				_balanceData = Balance.Balance.UnitsBalance.GetData(_edid);
			}
			if (_balanceData != null)
			{
				_edid = _balanceData.Edid;
				_id = _balanceData.Id;
			}
		}
	}
}

/*
 * Keeps a list of balance entries, loaded from the "data" key, and looks them up by numeric or
 * string id through a shared BalanceDataIndex. AfterLoad first drops disabled entries, unless
 * disabled ones are included, then stores that index and registers every entry. So AfterLoad must
 * run before GetData or AddReplaceData. The level-aware subclass splits each edid into a type and
 * a level in BuildSelfIndex and keeps its own (type, level) dictionary. That dictionary exists
 * only after BuildSelfIndex has run.
 */
using System;
using System.Collections.Generic;
using MathLib;
using System.Xml.Linq;
using Heroes.Common.Game;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class GenericBalanceHolder<TData> : IBalanceDataContainer where TData : class, IGenericBalanceData, new()
    {
        private BalanceDataIndex _dataIndex;

        public List<TData> Data
        {
            get { return _data; }
        }
        
        [JsonProperty("data")] private List<TData> _data = new List<TData>();

		public TData GetData(int id)
		{
			// The as cast gives null when the indexed entry is not a TData; the string overload
			// below works the same way.
			return _dataIndex.GetData(id) as TData;
		}
		
		public TData GetData(string id)
		{
			return _dataIndex.GetData(id) as TData;
		}

		/// <summary>
		/// Replaces only the first entry with the same id, removing it from the shared index and
		/// calling OnDataRemoved first. The new entry is appended at the end of the list, so list
		/// order can change. BuildSelfIndex then runs again so subclass lookups see the change.
		/// </summary>
		public void AddReplaceData(TData data)
		{
			for(int i = 0; i < _data.Count; i++)
			{
				if(_data[i].GetId() == data.GetId())
				{
					_dataIndex.Remove(_data[i]);
					OnDataRemoved(_data[i]);
					_data.RemoveAt(i);
					break;
				}
			}
			
			_data.Add(data);
			_dataIndex.Add(data);
			
			BuildSelfIndex();
		}

        public virtual void BeforeSave()
        {
        }
        
        public virtual void AfterLoad(BalanceDataIndex dataIndex)
        {
            if (!Balance.IncludeDisabled)
            {
                // Disabled entries are removed before indexing, so GetData never finds them unless
                // Balance.IncludeDisabled is set.
                _data.RemoveAll(x => x.Disabled);
            }
            
            _dataIndex = dataIndex;
			foreach(var elem in _data)
				_dataIndex.Add(elem);
        }

        public virtual void BuildSelfIndex()
		{
			
		}

		/// <summary>
		/// Called for the entry that AddReplaceData replaces, before it leaves the list.
		/// </summary>
		protected virtual void OnDataRemoved(TData data)
		{
		}
    }

    /// <summary>
    /// Two keys are equal when both Type and Level match; the hash XORs the hashes of the two
    /// parts.
    /// </summary>
    struct GenericBalanceHolderWithLevel_Key
    {
        public string Type;
        public int Level;

        public override bool Equals(object obj)
        {
            if (obj is GenericBalanceHolderWithLevel_Key)
            {
                var left = (GenericBalanceHolderWithLevel_Key)obj;
                return Type == left.Type && Level == left.Level;
            }
            
            return false;
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode() ^ Level.GetHashCode();
        }
    }

    public class GenericBalanceHolderWithLevel<TData> : GenericBalanceHolder<TData> where TData : class, IGenericBalanceDataWithLevel, new()
    {
        private Dictionary<GenericBalanceHolderWithLevel_Key, TData> _index;

        public TData GetData(string type, int level)
        {
            TData result;
            // TryGetValue leaves result at null when no entry has this type and level.
            _index.TryGetValue(new GenericBalanceHolderWithLevel_Key { Type = type, Level = level }, out result);
            return result;
        }

        public override void BeforeSave()
        {
            base.BeforeSave();

            // Sorting by Type, then Level, makes saved data group each type with its levels in
            // ascending order.
            Data.Sort(delegate(TData left, TData right)
            {
                var result = left.Type.CompareTo(right.Type);
                if (result == 0)
                    result = left.Level.CompareTo(right.Level);
                return result;
            });
        }
        
        public override void AfterLoad(BalanceDataIndex dataIndex)
        {
            base.AfterLoad(dataIndex);
        }

        public override void BuildSelfIndex()
        {
            base.BuildSelfIndex();

            _index = new Dictionary<GenericBalanceHolderWithLevel_Key, TData>();
            
            foreach(var data in Data)
            {
                // The edid is split at its last underscore. "archer_3" gives type "archer" and
                // level 3. If the text after the underscore is not a number, Level keeps whatever
                // value it already had. An edid with no underscore becomes the type, with level 1.
                var index = data.GetEdid().LastIndexOf('_');
                if (index != -1)
                {
                    data.Type = data.GetEdid().Substring(0,  index);
                    int level;
                    if (int.TryParse(data.GetEdid().Substring(index + 1, data.GetEdid().Length - (index+1)), out level))
                        data.Level = level;
                }
                else
                {
                    data.Type = data.GetEdid();
                    data.Level = 1;
                }
                
                // A second entry with an existing type and level makes Add throw; the exception is
                // swallowed, so the first entry stays indexed.
                try
                {
                    _index.Add(new GenericBalanceHolderWithLevel_Key { Type = data.Type, Level = data.Level}, data);
                }
                catch (Exception)
                {
                    
                }
            }
        }

        /// <summary>
        /// Steps up from level 1 until a level is missing, so it returns the highest level in an
        /// unbroken run. With levels 1, 2 and 4 it returns level 2; without level 1 it returns
        /// null.
        /// </summary>
        public TData GetMaxLevel(string type)
        {
            int curLevel = 1;
            TData maxData = null;

            while(true)
            {
                var data = GetData(type, curLevel);
                if (data == null)
                    break;
                maxData = data;
                curLevel++;
            }
            
            return maxData;
        }

    }
}

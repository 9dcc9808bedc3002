/*
 * Holds a hero's level table as loaded from JSON, kept in private fields. After deserialization
 * the table is sorted by experience and checked. It must list levels 1, 2, 3 and so on with
 * experience never decreasing, or an exception is thrown. GetByLevel reads position level - 1
 * directly. GetByExp binary-searches for the highest level whose experience does not exceed the
 * given value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
	public class HeroLevels : IGenericBalanceData
	{
        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

	    [JsonProperty("edid")]
		private string _edid;

		[JsonProperty("id")]
		private int _id;

		[JsonProperty("data")]
		private List<HeroLevelDesc> _levels;

	    public List<HeroLevelDesc> Levels
	    {
	        get { return _levels; }
	    }



		#region IGenericBalanceHolder implementation

		public HeroLevelDesc GetByLevel(int level)
		{
		    // Levels past the table return null; level 0 or below indexes -1 and throws
		    // ArgumentOutOfRangeException.
		    if (level - 1 >= _levels.Count)
		        return null;
			HeroLevelDesc desc = _levels[level - 1];
			// The validation after deserialization makes this hold for loaded tables.
			if (desc.Level != level) throw new Exception("hero levels array not valid");
			return desc;
		}

        public HeroLevelDesc GetByExp(int exp)
        {
            // Example: experience thresholds [0, 100, 250] and exp 150 give a complement of 2, so
            // index 1 and level 2 are returned. An exp below the first threshold yields -1 and
            // throws.
            int index = _levels.BinarySearch(new HeroLevelDesc(0, exp), new HeroLevelDescComparerByExp());
            if (index < 0)
                index = ~index - 1;
            return _levels[index];
        }

		public string GetEdid()
		{
			return _edid;
		}

		public int GetId()
		{
			return _id;
		}

		public void SetId(int id)
		{
			_id = id;
		}

	    public void SetEdid(string edid)
	    {
	        _edid = edid;
	    }

	    public void FillSampleData()
	    {
            // Two levels with thresholds 0 and 100, which pass the checks in OnDeserializedMethod.
            _levels = new List<HeroLevelDesc>();
            _levels.Add(new HeroLevelDesc(1, 0));
            _levels.Add(new HeroLevelDesc(2, 100));
            _edid = "default";
	    }

		#endregion

	    [OnDeserialized]
	    internal void OnDeserializedMethod(StreamingContext context)
	    {
	        // Sorting by experience first means the level-number checks below catch tables whose
	        // levels and experience disagree.
	        _levels.Sort(new HeroLevelDescComparerByExp());
	        // The flag becomes true when a rule is broken, and the method then throws.
	        bool valid = false;
	        // Stops one short of the end because each pass also compares with the next entry.
	        for (int i = 0; i < _levels.Count - 1; i++)
	        {
	            if (_levels[i].Level != i + 1)
	            {
	                valid = true;
	                break;
	            }
	            if (Levels[i].Level + 1 != Levels[i + 1].Level)
	            {
	                valid = true;
	                break;
	            }
                if (Levels[i].Exp > Levels[i + 1].Exp)
	            {
	                valid = true;
	                break;
	            }
	        }
            if (valid) throw new Exception("Hero levels array is not valid");
	    }
    }

    public class HeroLevelsCollection: GenericBalanceHolder<HeroLevels>
    {

    }
}

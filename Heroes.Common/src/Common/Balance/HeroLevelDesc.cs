/*
 * Pairs a hero level with an experience amount for JSON, and the comparer orders such pairs by
 * experience alone, ignoring level.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
    public class HeroLevelDesc
    {
        [JsonProperty("level")] public int Level { get; set; }
        [JsonProperty("exp")] public int Exp { get; set; }

        public HeroLevelDesc(int level, int exp)
        {
            Level = level;
            Exp = exp;
        }
    }

    class HeroLevelDescComparerByExp : IComparer<HeroLevelDesc>
    {
        public int Compare(HeroLevelDesc x, HeroLevelDesc y)
        {
            return x.Exp.CompareTo(y.Exp);
        }
    }
}

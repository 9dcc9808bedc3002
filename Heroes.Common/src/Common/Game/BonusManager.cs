/*
 * Tracks timed bonuses per BonusType against the owning profile's think time. ExtendOrAddBonus
 * either lengthens an existing bonus or starts a new one at the current think time.
 * ComputeBonusAmount sums the amounts for a type, and Update drops bonuses whose end has been
 * reached. Initialize must run before adding or updating, also after deserialization, because the
 * profile is not serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game
{
    public class BonusManager
    {
        public BonusManager()
        {
            _bonuses = new List<ActiveBonus>();
        }

        public void Initialize(PrivateProfile profile)
        {
            _profile = profile;
        }

        /// <summary>
        /// An existing bonus of this type only gains length. The amount passed in is ignored, so
        /// the original amount stays in force.
        /// </summary>
        public void ExtendOrAddBonus(BonusType type, decimal amount, Time length)
        {
            var existingBonus = _bonuses.Find(x => x.BonusType == type);
            if (existingBonus != null)
            {
                existingBonus.Length += length;
            }
            else
            {
                AddBonus(type, amount, length);
            }
        }

        private void AddBonus(BonusType type, decimal amount, Time length)
        {
            _bonuses.Add(new ActiveBonus() { StartTime = (_profile.CurrentThinkTime), Length = length, Amount = amount, BonusType = type });
        }

        public decimal ComputeBonusAmount(BonusType type)
        {
            decimal result = 0;
            foreach (var bonus in _bonuses)
            {
                if (bonus.BonusType == type)
                {
                    result += bonus.Amount;
                }
            }
            return result;
        }

        public void Update()
        {
            for (int i = 0; i < _bonuses.Count; ++i)
            {
                // A bonus ends once start plus length reaches the think time. Example: started at
                // 100 with length 50, it is removed by the first Update at 150 or later.
                if (_bonuses[i].StartTime + _bonuses[i].Length <= _profile.CurrentThinkTime)
                {
                    _bonuses.RemoveAt(i);
                    // Steps back so the element shifted into the removed slot is also checked.
                    --i;
                }
            }
        }

        private class ActiveBonus
        {
            [JsonProperty("startTime")]
            public Time StartTime;

            [JsonProperty("length")]
            public Time Length;

            [JsonProperty("bonusType")]
            public BonusType BonusType;

            [JsonProperty("amount")]
            public decimal Amount;
        }

        private PrivateProfile _profile;

        [JsonProperty("bonuses")]
        private List<ActiveBonus> _bonuses;
    }
}

/*
 * Combines army capacity and unit strength into one integer score: (Capacity / 50 +
 * sqrt(UnitsPower) × 0.4 / 50) × 10000, truncated. Example: capacity 100 and units power 2500 give
 * (2 + 0.4) × 10000 = 24000.
 */
using System;

namespace Heroes.Common.Game
{
    public class EstimatedPower
    {
        public int Capacity
        {
            get;
            set;
        }

        public float UnitsPower
        {
            get;
            set;
        }

        public void LoadFrom(EstimatedPower other)
        {
            Capacity = other.Capacity;
            UnitsPower = other.UnitsPower;
        }

        public int ComputeFinalValue()
        {
            float capacityPower = (float)Capacity / 50;
            float unitsPower = (float)Math.Pow(UnitsPower, 0.5) * 0.4f / 50f;
            return (int)((capacityPower + unitsPower) * 10000);
        }
    }
}

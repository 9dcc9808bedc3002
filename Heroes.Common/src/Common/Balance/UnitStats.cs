/*
 * Balance data for matching units and for their combat stats, read from JSON under the property
 * names shown. UnitFilter tests a unit's balance data against the filter's criteria. UnitStats
 * holds damage, cooldown and strike values, copies them with LoadFrom and adds a set of modifiers
 * to them with Apply.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
	public class UnitFilter
	{
		[JsonProperty("edid")]
		public string Edid { get; set; }

		[JsonProperty("edidList")]
		public List<string> EdidList { get; set; }

		[JsonProperty("attackType")]
		public AttackType AttackType { get; set; }

		[JsonProperty("unitType")]
		public UnitType UnitType { get; set; }

		/// <summary>
		/// Each criterion that is set must hold, and Edid and the EdidList entries may name either
		/// the unit's Type or its Edid. A null or empty Edid and a null EdidList are skipped, but
		/// an empty EdidList matches no unit.
		/// </summary>
		public bool IsMatches(UnitBalanceData unit)
		{
			if (!string.IsNullOrEmpty(Edid) && Edid != unit.Type && Edid != unit.Edid)
			{
				return false;
			}

			// For AttackType and likewise UnitType, Any and None leave the type unchecked.
			// Otherwise the filter and the unit must share at least one flag bit.
			if (AttackType != AttackType.Any && AttackType != AttackType.None && (AttackType & unit.AttackType) == 0)
			{
				return false;
			}

			if (UnitType != UnitType.Any && UnitType != UnitType.None && (UnitType & unit.UnitType) == 0)
			{
				return false;
			}

			if (EdidList != null && EdidList.Find(x => x == unit.Type || x == unit.Edid) == null)
			{
				return false;
			}

			return true;
		}
	}

	public class UnitStats
	{
		[JsonProperty("damageMin")]
		public int DamageMin { get; set; }

		[JsonProperty("damageMax")]
		public int DamageMax { get; set; }

		[JsonProperty("cooldown")]
		public int Cooldown { get; set; }

		[JsonProperty("criticalStrikeAmount")]
		public decimal CriticalStrikeAmount { get; set; }

		[JsonProperty("criticalStrikeProbability")]
		public decimal CriticalStrikeProbability { get; set; }

		[JsonProperty("counterStrikeAmount")]
		public decimal CounterStrikeAmount { get; set; }

		public UnitStats()
		{
		}

		public UnitStats(UnitStats other)
		{
			LoadFrom(other);
		}

		public void LoadFrom(UnitStats other)
		{
			DamageMin = other.DamageMin;
			DamageMax = other.DamageMax;
			Cooldown = other.Cooldown;
			CriticalStrikeAmount = other.CriticalStrikeAmount;
			CriticalStrikeProbability = other.CriticalStrikeProbability;
			CounterStrikeAmount = other.CounterStrikeAmount;
		}

		/// <summary>
		/// Adds each field of stats to this one as a delta. Cooldown and the decimal values are not
		/// clamped and may go negative, but damage may not.
		/// </summary>
		public void Apply(UnitStats stats)
		{
			DamageMin = ModifyNonZeroPositiveStat(DamageMin, stats.DamageMin);
			DamageMax = ModifyNonZeroPositiveStat(DamageMax, stats.DamageMax);
			Cooldown = ModifyStat(Cooldown, stats.Cooldown);
			CriticalStrikeAmount = ModifyStat(CriticalStrikeAmount, stats.CriticalStrikeAmount);
			CriticalStrikeProbability = ModifyStat(CriticalStrikeProbability, stats.CriticalStrikeProbability);
			CounterStrikeAmount = ModifyStat(CounterStrikeAmount, stats.CounterStrikeAmount);
		}
		
		/// <summary>
		/// A damage of 0 stays 0, and any other result is at least 1: 5 with modifier -10 gives 1,
		/// and 5 with +3 gives 8.
		/// </summary>
		int ModifyNonZeroPositiveStat(int oldValue, int modifier)
		{
			if (oldValue > 0)
			{
				return System.Math.Max(oldValue + modifier, 1);
			}

			return 0;
		}

		int ModifyNonZeroPositiveStat(int oldValue, int modifier, decimal multiplier)
		{
			if (oldValue > 0)
			{
				return (int)System.Math.Max((decimal)oldValue * multiplier + modifier, 1m);
			}

			return 0;
		}

		int ModifyPositiveStat(int oldValue, int modifier, decimal multiplier)
		{
			return (int)System.Math.Max((decimal)oldValue * multiplier + modifier, 0m);
		}

		int ModifyStat(int oldValue, int modifier, decimal multiplier)
		{
			return (int)((decimal)oldValue * multiplier + modifier);
		}

		int ModifyStat(int oldValue, int modifier)
		{
			return oldValue + modifier;
		}

		decimal ModifyStat(decimal oldValue, decimal modifier)
		{
			return oldValue + modifier;
		}
	}
}

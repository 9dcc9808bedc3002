/*
 * Describes one effect of a unit skill, read from JSON: a stats modifier, a special modifier,
 * target filters and impact values. UnitSkill first calls CanBeApplied to decide whether the
 * effect reaches a target cell. It then uses RecomputeStats to fold the modifier into a copy of
 * the stats, or ComputeImpact to get a numeric impact scaled by the source hero's magic school
 * skill.
 */
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Hero;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
	public class SkillEffect
	{
		/// <summary>
		/// Set by Initialize, which UnitSkill calls for each of its effects after deserialization.
		/// </summary>
		[JsonIgnore]
		public UnitSkill ParentSkill { get; private set; }

		[JsonProperty("statsModifier")]
		public UnitStats StatsModifier { get; set; }

		[JsonProperty("specialModifier")]
		public SpecialModifer SpecialModifer { get; set; }		

		[JsonProperty("magicSchoolLevelFilter")]
		public int MagicSchoolLevelFilter { get; set; }

		[JsonProperty("unitTypeFilter")]
		public UnitType[] UnitTypeFilter { get; set; }

		[JsonProperty("attackTypeFilter")]
		public AttackType[] AttackTypeFilter { get; set; }

		[JsonProperty("unitFilter")]
		public string[] UnitFilter { get; set; }

		[JsonProperty("impact")]
		public decimal Impact { get; set; }

		[JsonProperty("magicImpact")]
		public decimal MagicImpact { get; set; }

		[JsonProperty("spawnUnit")]
		public string SpawnUnit { get; set; }

		/// <summary>
		/// Empty filter arrays mean no filtering, so an effect whose JSON has no filters applies to
		/// any cell.
		/// </summary>
		public SkillEffect()
		{
			StatsModifier = new UnitStats();
			MagicSchoolLevelFilter = int.MaxValue;
			SpecialModifer = SpecialModifer.Nothing;
			AttackTypeFilter = new AttackType[0];
			UnitTypeFilter = new UnitType[0];
			UnitFilter = new string[0];
		}

		public void Initialize(UnitSkill unitSkill)
		{
			ParentSkill = unitSkill;
		}

		/// <summary>
		/// A null cell always passes. For the attack and unit type filters, an empty list or one
		/// containing Any lets every cell through. Any other active filter rejects an empty cell, a
		/// unit with Hp at or below zero, or a unit not listed. UnitFilter has no Any entry and
		/// matches the unit's Type string.
		/// </summary>
		public bool CanBeApplied(IBattleCell destCell)
		{
			if (destCell == null)
			{
				return true;
			}

			if (AttackTypeFilter.Length > 0 && !AttackTypeFilter.Contains(AttackType.Any) &&
				(destCell.Unit == null || destCell.Hp <= 0 || !AttackTypeFilter.Contains(destCell.Unit.BalanceData.AttackType)))
			{
				return false;
			}

			if (UnitTypeFilter.Length > 0 && !UnitTypeFilter.Contains(UnitType.Any) &&
				(destCell.Unit == null || destCell.Hp <= 0 || !UnitTypeFilter.Contains(destCell.Unit.BalanceData.UnitType)))
			{
				return false;
			}

			if (UnitFilter.Length > 0 &&
				(destCell.Unit == null || destCell.Hp <= 0 || !UnitFilter.Contains(destCell.Unit.BalanceData.Type)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Works on a copy, so the caller's stats stay unchanged; DamageToMax or DamageToMin then
		/// collapses the damage range to one end after the modifier is applied.
		/// </summary>
		public UnitStats RecomputeStats(UnitStats stats)
		{
			var result = new UnitStats(stats);
			result.Apply(StatsModifier);

			if (SpecialModifer == SpecialModifer.DamageToMax)
			{
				result.DamageMin = result.DamageMax;
			}
			else if (SpecialModifer == SpecialModifer.DamageToMin)
			{
				result.DamageMax = result.DamageMin;
			}

			return result;
		}

		/// <summary>
		/// Returns Impact plus the hero's magic school skill effect times MagicImpact; with no
		/// hero, or a unit with no magic school, the added part is zero. Impact 10, MagicImpact 2
		/// and a skill effect of 5 give 20.
		/// </summary>
		public decimal ComputeBaseSourceImpact(Unit srcUnit, Hero srcHero)
		{
			decimal statValue = 0;

			if (srcHero != null && srcUnit.BalanceData.MagicSchool != MagicSchool.None)
			{
				statValue += srcUnit.BalanceData.MagicSchoolHeroSkill.GetEffect<decimal>(srcHero);
			}

			return Impact + statValue * MagicImpact;
		}

		public decimal ComputeImpact(IBattleCell srcCell, IBattleCell destCell)
		{
			Hero srcHero = srcCell.PlayerLogic.Player.Hero;
			Hero destHero = destCell.PlayerLogic.Player.Hero;

			return ComputeBaseSourceImpact(srcCell.Unit, srcHero);
		}
	}
}

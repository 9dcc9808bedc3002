/*
 * Describes a unit skill read from JSON: a list of SkillEffect entries plus round counts, cast
 * filters and energy price values. RecomputeStats and ComputeImpact walk the effects and filter
 * them by the target cell. The rounds methods scale a spell's duration by the source hero's magic
 * school skill.
 */
using System.Runtime.Serialization;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Hero;
using Newtonsoft.Json;

namespace Heroes.Common.Balance
{
	public class UnitSkill
	{
		[JsonIgnore]
		public UnitBalanceData Unit { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("rounds")]
		public int Rounds { get; set; }

		[JsonProperty("magicRounds")]
		public int MagicRounds { get; set; }

		[JsonProperty("effects")]
		public SkillEffect[] Effects { get; set; }

		[JsonProperty("targets")]
		public Targets Targets { get; set; }

		[JsonProperty("unitTypeCastFilter")]
		public UnitType UnitTypeCastFilter { get; set; }

		[JsonProperty("attackTypeCastFilter")]
		public AttackType AttackTypeCastFilter { get; set; }

		[JsonProperty("energyPriceBase")]
		public int EnergyPriceBase { get; set; }

		[JsonProperty("energyPriceFromImpactMultiplier")]
		public decimal EnergyPriceFromImpactMultiplier { get; set; }

		/// <summary>
		/// Effects apply in array order, each to the result of the one before, so their order
		/// affects the result; effects whose filters reject the cell are skipped.
		/// </summary>
		public UnitStats RecomputeStats(IBattleCell cell, UnitStats stats)
		{
			var result = new UnitStats(stats);

			for (int i = 0; i < Effects.Length; i++)
			{
				SkillEffect effect = Effects[i];

				if (effect.CanBeApplied(cell))
				{
					result = effect.RecomputeStats(result);
				}
			}

			return result;
		}

		/// <summary>
		/// Only the first effect with the given special modifier counts; the result is zero when
		/// there is no such effect or its filters reject the target.
		/// </summary>
		public decimal ComputeImpact(IBattleCell srcCell, IBattleCell destCell, SpecialModifer modifier)
		{
			decimal impact = 0;

			var modifierValue = GetSpecialModifier(modifier);

			if (modifierValue != null && modifierValue.CanBeApplied(destCell))
			{
				impact += modifierValue.ComputeImpact(srcCell, destCell);
			}
			
			return impact;
		}

		public SkillEffect GetSpecialModifier(SpecialModifer modifier)
		{
			for (int i = 0; i < Effects.Length; i++)
			{
				SkillEffect effect = Effects[i];

				if (effect.SpecialModifer == modifier)
				{
					return effect;
				}
			}

			return null;
		}

		public bool HasSpecialModifier(SpecialModifer modifier)
		{
			return GetSpecialModifier(modifier) != null;
		}

		/// <summary>
		/// Non-spells use Rounds as is. For spells the multiplier starts at 1 and grows by the
		/// hero's skill effect, and the sum is truncated: Rounds 2, MagicRounds 3 and an effect of
		/// 0.5 give 2 + 4.5, so 6.
		/// </summary>
		public int GetBaseModifiedRounds(Unit srcUnit, Hero srcHero)
		{
			if (srcUnit.BalanceData.UnitType == UnitType.Spell)
			{
				decimal statValue = 1;

				if (srcHero != null && srcUnit.BalanceData.MagicSchool != MagicSchool.None)
				{
					statValue += srcUnit.BalanceData.MagicSchoolHeroSkill.GetEffect<decimal>(srcHero);
				}

				return (int)(Rounds + (MagicRounds * statValue));
			}

			return Rounds;
		}
		
		public int GetModifiedRounds(IBattleCell battleCell)
		{
			return GetBaseModifiedRounds(battleCell.Unit, battleCell.PlayerLogic.Player.Hero);
		}

		/// <summary>
		/// True when the skill lasts any rounds, counting MagicRounds only for spell units.
		/// </summary>
		public bool HasModifiedRounds(IBattleCell battleCell)
		{
			return Rounds > 0 || (battleCell.Unit.BalanceData.UnitType == UnitType.Spell && MagicRounds > 0);
		}

		/// <summary>
		/// Cast filters default to Any, and Effects defaults to an empty array so the loops here
		/// work when the JSON leaves it out.
		/// </summary>
		public UnitSkill()
		{
			UnitTypeCastFilter = UnitType.Any;
			AttackTypeCastFilter = AttackType.Any;
			Effects = new SkillEffect[0];
		}

		public void Initialize(UnitBalanceData unit)
		{
			Unit = unit;
		}

		/// <summary>
		/// Gives each effect a back reference to this skill once deserialization finishes.
		/// </summary>
		[OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			foreach (var effect in Effects)
			{
				effect.Initialize(this);
			}
		}
	}
}

/// <summary>
/// String keys naming six hero secondary skills, such as critical strike probability and artillery.
/// </summary>
public class HeroSecondarySkills
{
	public const string CriticalStrikeProbability = "critical_strike_probability";

	public const string AdvancedHealing = "advanced_healing";

	public const string ResourcesProductionSpeed = "resources_production_speed";

	public const string AdditionalLoot = "additional_loot";

	public const string AdditionalExp = "additional_exp";

	public const string Artillery = "artillery";
}

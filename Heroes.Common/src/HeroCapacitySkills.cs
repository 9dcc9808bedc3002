/// <summary>
/// String keys naming two hero capacity skills, army size and mana.
/// </summary>
public class HeroCapacitySkills
{
	public const string ArmySize = "hero_army_size";

	public const string Mana = "mana";
}

/*
 * Declares two balance enums: unit kinds known to the AI, and target choices.
 */
namespace Heroes.Common.Balance
{
	public enum AiKnownUnitTypes { 
			//core
			slow, speed, blind, bless, rage, sight,
			//complex
			obstacle, magicshield, antimagic
	}
	/// <summary>
	/// None is zero, and the rest count up from one in the order listed.
	/// </summary>
	public enum Targets {None=0, NearMe, NearMeBeforeWeapons, Me, AttackedEnemy, CastOnAllies, CastOnEnemies, CastOnEmptyEnemies, CastOnAny}
}

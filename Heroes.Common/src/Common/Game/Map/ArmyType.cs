/*
 * Kinds of army; EstimatePower picks Online, Fort/Defence or otherwise raid components.
 */
namespace Heroes.Common.Game.Map
{
	public enum ArmyType
	{
		Raid,
		Fort,
		Online,
		Hero,
		Defence
	}
}

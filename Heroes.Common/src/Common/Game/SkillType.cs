namespace Heroes.Common.Game
{
	/// <summary>
	/// Kinds of hero skill points. The values index Hero's point array, so they run from zero;
	/// the points a level brings (Passive) are the ones secondary skills cost. The client's windows
	/// also call them CapacitySkill/Attack and SecondarySkill/Defense.
	/// </summary>
	public enum SkillType
	{
		Capacity = 0,
		Secondary = 1,
		Passive = Secondary,
		CapacitySkill = Capacity,
		SecondarySkill = Secondary,
		Attack = Capacity,
		Defense = Secondary
	}
}

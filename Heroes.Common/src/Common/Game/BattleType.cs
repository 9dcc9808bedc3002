namespace Heroes.Common.Game
{
	/// <summary>
	/// The kind of a battle, as battle logs and score counters tell them apart.
	/// </summary>
	public enum BattleType
	{
		Pvp,
		Pve,
		Siege,
		Online,
		Training
	}
}

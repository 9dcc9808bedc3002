namespace Heroes.Common.Game.Battle
{
	/// <summary>
	/// How BattleCell.ComputeBuffsImpact combines the impacts of a cell's skills and buffs. Sum
	/// adds them up; Add is the same thing under the name that method tests.
	/// </summary>
	public enum FuncType
	{
		Sum,
		Multiply,
		Add = Sum
	}
}

namespace Heroes.Common.Game.Map
{
	/// <summary>
	/// Told when the level of its map object changes.
	/// </summary>
	public interface ILevelChanged
	{
		void OnLevelChanged(int prev, int newone);
	}
}

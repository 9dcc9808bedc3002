namespace Heroes.Common.Game.Map
{
	/// <summary>
	/// Told when the owner of its map object changes.
	/// </summary>
	public interface IOwnerChanged
	{
		void OnOwnerChanged();
	}
}

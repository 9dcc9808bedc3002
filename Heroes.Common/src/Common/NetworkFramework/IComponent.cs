namespace Heroes.Common.NetworkFramework
{
	/// <summary>
	/// A part of a NetworkObject, serialized with it in its components list.
	/// </summary>
	public interface IComponent
	{
		void Initialize(NetworkObject obj);
		void Deinitialize();
		void Activate();
	}

	/// <summary>
	/// Something the manager's time queue calls back at a scheduled time.
	/// </summary>
	public interface IThinkable
	{
		void Think(Time time);
	}
}

namespace Heroes.Client.NetworkClient
{
	/// <summary>
	/// network connection state
	/// </summary>
	public enum NetworkConnectionState
	{
		/// <summary>
		/// Values are explicit, so the numbers stay stable if members are reordered.
		/// </summary>
		Connecting				= 0,
		Connected				= 1,
		Disconnected			= 2
	}
}

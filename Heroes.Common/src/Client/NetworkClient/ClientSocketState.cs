namespace Heroes.Client.NetworkClient
{
	/// <summary>
	/// Web socket state container
	/// </summary>
	public enum ClientSocketState : ushort
	{
		/// <summary>
		/// connection state = in process or not yet start
		/// </summary>
		CONNECTING						= 0,
		/// <summary>
		/// connection state = ready
		/// </summary>
		OPEN							= 1,
		/// <summary>
		/// connection state = closing
		/// </summary>
		CLOSING							= 2,
		/// <summary>
		/// connection state = closed
		/// </summary>
		CLOSED							= 3
	}
}

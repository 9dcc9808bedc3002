namespace Heroes.Client.NetworkClient
{
	/// <summary>
	/// Interface to platform specific network classes implementation:
	/// WebSocket
	/// </summary>
	public interface IClientSocket
	{
		/// <summary>
		/// implementation side error description
		/// </summary>
		string						error						{ get; }
		/// <summary>
		/// implementation side connection state
		/// </summary>
		ClientSocketState			ReadyState					{ get; }
				
		/// <summary>
		/// implementation side connect implementation
		/// </summary>
		void						Connect						();
		/// <summary>
		/// implementation side send implementation
		/// </summary>
		/// <param name="buffer">buffer to send</param>
		void						Send						(byte[] buffer);
		/// <summary>
		/// implementation side recv implementation
		/// </summary>
		/// <returns>recv buffer or null</returns>
		byte[]						Recv						();
		/// <summary>
		/// implementation side close implementation
		/// </summary>
		void						Close						();
		/// <summary>
		/// implementation side connection resources deallocation
		/// </summary>
		void						Dispose						();
	};
}

using Heroes.Common.Operations;

namespace Heroes.Client.NetworkClient
{
	/// <summary>
	/// pending request with its response callback
	/// </summary>
	public struct RequestQueue
	{
		public delegate void OnResponseDelegate(OperationResponse response);

		public OnResponseDelegate OnResponse;
		/// <summary>
		/// Matches this pending callback to its response.
		/// </summary>
		public int SequenceNumber;
	}
}

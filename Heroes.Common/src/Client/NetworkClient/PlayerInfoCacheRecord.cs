using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;

namespace Heroes.Client.NetworkClient
{
	/// <summary>
	/// cached player info with its update time
	/// </summary>
	internal struct PlayerInfoCacheRecord
	{
		public PlayerInfo Info;
		/// <summary>
		/// Time Info was last refreshed, for judging how old the cached entry is.
		/// </summary>
		public Time LastUpdateTime;
	}
}

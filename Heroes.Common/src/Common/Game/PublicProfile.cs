/*
 * Serializable public player data; ChangePlayerName stores the new name and then raises a
 * WeakEvent that is created lazily.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Game
{
	public class PublicProfile
	{
		private WeakEvent<PublicProfile> _playerNameChangedEvent;

		public event WeakEvent<PublicProfile>.EventDelegate PlayerNameChangedEvent
		{
			add
			{
				// The event object exists only after the first subscriber arrives, which is why
				// ChangePlayerName checks it for null before raising it.
				if (_playerNameChangedEvent == null)
				{
					_playerNameChangedEvent = new WeakEvent<PublicProfile>();
				}
				_playerNameChangedEvent.Add(value);
			}
			remove
			{
				_playerNameChangedEvent.Remove(value);
			}
		}

		public void ChangePlayerName(string name)
		{
			PlayerName = name;
			if (_playerNameChangedEvent != null)
			{
				_playerNameChangedEvent.Raise(this);
			}
		}

		[JsonProperty]
		public long Id { get; set; }

		[JsonProperty]
		public string PlayerName { get; set; }

		[JsonProperty]
		public bool IsOnline { get; set; }

		[JsonProperty]
		public string Lang { get; set; }

		[JsonProperty]
		public int BannedFromChatUntil { get; set; }
	}
}

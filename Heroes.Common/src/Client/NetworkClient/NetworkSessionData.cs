/*
 * NetworkSessionData holds client session data: a count of quests to close and a
 * quest-state-changed event. Subscribers are stored through WeakEvent rather than an ordinary
 * delegate field. OnQuestStateChanged raises that event with the affected quest.
 */
using System.Collections.Generic;

using Heroes.Common.Balance.Quests;

namespace Heroes.Client.NetworkClient {
    public class NetworkSessionData {
        private HashSet<string> _newAchievements = new HashSet<string>();

        public int QuestsToCloseCount { get; set; }

        public NetworkSessionData(NetworkConnection _connection) {
        }

        private WeakEvent<Quest> _questStateChangedEvent = new WeakEvent<Quest>();

        /// <summary>
        /// The custom add and remove accessors route subscriptions into the WeakEvent, so += and -=
        /// on this event go through it.
        /// </summary>
        public event WeakEvent<Quest>.EventDelegate QuestStateChangedEvent {
            add { this._questStateChangedEvent.Add(value); }
            remove { this._questStateChangedEvent.Remove(value); }
        }

        public void OnQuestStateChanged(Quest quest) {
            this._questStateChangedEvent.Raise(quest);
        }
    }
}

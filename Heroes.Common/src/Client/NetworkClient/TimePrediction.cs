/*
 * TimePrediction estimates server time from the client clock. Sync records a matching pair of
 * client and server times, and Update adds the client time elapsed since that pair to the server
 * time. Before the first Sync, PredictedTime stays at zero.
 */
using Heroes.Common.NetworkFramework;

namespace Heroes.Client.NetworkClient {
    public class TimePrediction {
        private bool _synced;
        private Time _clientSyncTime;
        private Time _serverSyncTime;
        private Time _predictedTime = Time.FromSeconds(0);

        public void Sync(Time curTime, Time serverTime) {
            _clientSyncTime = curTime;
            _serverSyncTime = serverTime;
            _synced = true;
            _predictedTime = _serverSyncTime;
        }

        /// <summary>
        /// Example: after Sync(100 s, 5000 s), Update(103 s) gives 103 - 100 + 5000 = 5003 s.
        /// </summary>
        public void Update(Time curTime) {
            if (_synced)
                _predictedTime = curTime - _clientSyncTime + _serverSyncTime;
        }

        public Time PredictedTime {
            get { return _predictedTime; }
        }

        /// <summary>
        /// Elapsed time since the sync as of the last Update; it is 3 s in the example above, and
        /// zero right after Sync.
        /// </summary>
        public Time TimeSinceSync {
            get { return _predictedTime - _serverSyncTime; }
        }

        public Time SyncTime {
            get { return _serverSyncTime; }
        }
    }
}

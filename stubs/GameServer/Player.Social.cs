// Game server stand-in: what the server keeps of one player beside the profile: the clan, the
// tasks sent and not acknowledged yet, the chat rooms, the game event scores, the gambling cards
// and the ban.
using System.Collections.Generic;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using BalanceGameEvent = Heroes.Common.Balance.GameEvents.GameEventData;

namespace Heroes.GameServer
{
    public partial class Player
    {
        private uint _lastTaskId;

        /// <summary>
        /// The player's clan, or null.
        /// </summary>
        public Clan Clan { get; set; }

        /// <summary>
        /// The role, the units donated and received, the request for units and, outside a clan,
        /// the join requests.
        /// </summary>
        public ClanMemberData ClanMember { get; } = new ClanMemberData { JoinRequests = new List<JoinRequest>() };

        public Time BannedFromGameUntil { get; set; }

        /// <summary>
        /// The arena score of the online battles whose results the server applied.
        /// </summary>
        public int ArenaScore { get; set; }

        /// <summary>
        /// Events sent with a task id and not acknowledged yet (ApplyProfileDataEvent,
        /// UpdateDailyQuestsEvent), by that id; they are sent again when the player enters.
        /// </summary>
        public SortedDictionary<uint, IOperation> Tasks { get; } = new SortedDictionary<uint, IOperation>();

        /// <summary>
        /// The chat rooms joined in this game session.
        /// </summary>
        public HashSet<string> ChatRooms { get; } = new HashSet<string>();

        /// <summary>
        /// The last message id the player was sent in each chat room.
        /// </summary>
        public Dictionary<string, long> ChatRead { get; } = new Dictionary<string, long>();

        /// <summary>
        /// The game event scores by the id of the event's run.
        /// </summary>
        public Dictionary<long, GameEventPlayerScoreData> GameEventScores { get; } = new Dictionary<long, GameEventPlayerScoreData>();

        public bool GameEventScoresChanged { get; set; }

        /// <summary>
        /// The cards of the gambling game dealt to the player, with their present odds.
        /// </summary>
        public List<GamblingGameEvent.GamblingGameCard> GamblingCards { get; set; }

        /// <summary>
        /// Sends the event (the client applies it and answers with the task id); the server's
        /// copy takes it when acknowledged.
        /// </summary>
        public void SendTask(IOperation task)
        {
            uint id = ++_lastTaskId;
            if (task is ApplyProfileDataEvent)
                ((ApplyProfileDataEvent)task).TaskId = id;
            else
                ((UpdateDailyQuestsEvent)task).TaskId = id;
            Tasks.Add(id, task);
            if (Session != null)
                Session.SendEvent(task);
        }

        public void ApplyTask(uint id)
        {
            IOperation task;
            if (!Tasks.TryGetValue(id, out task))
                return;
            Tasks.Remove(id);
            if (task is ApplyProfileDataEvent)
                ((ApplyProfileDataEvent)task).ApplyToProfile(Profile);
            else
                Profile.DailyQuestManager.ApplyChanges(_questContext, (UpdateDailyQuestsEvent)task);
        }

        /// <summary>
        /// Counts the score for the run of the event going on at the profile's time.
        /// </summary>
        private void AddGameEventScore(BalanceGameEvent gameEvent, string group, int score)
        {
            var run = GameServer.GameEventRun(gameEvent, Profile.CurrentThinkTime);
            if (run == null || Profile.CurrentThinkTime < run.StartTime)
                return;
            GameEventPlayerScoreData data;
            if (!GameEventScores.TryGetValue(run.Id, out data))
                GameEventScores[run.Id] = data = new GameEventPlayerScoreData { Id = run.Id, Group = group };
            data.Score += score;
            GameEventScoresChanged = true;
        }
    }
}

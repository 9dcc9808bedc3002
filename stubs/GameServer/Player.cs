// Game server stand-in: one player as the server keeps them, with the server's own copy of the
// profile, the game context the shared operations run in and the system context of that profile.
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using log4net;

namespace Heroes.GameServer
{
    public partial class Player : IGameContext, ISystemContext
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Player));

        private readonly QuestExecutionContext _questContext;

        public Player(long id, string name, Time now)
        {
            Public = new PublicProfile { Id = id, PlayerName = name, Lang = "en" };
            Profile = NewProfile();
            Profile.Initialize(this, id, now, MapMode.MyMap);
            _questContext = new QuestExecutionContext(Profile, null);
            Heroes.Common.Balance.Balance.QuestBalance.InitializeStates(_questContext);
            Heroes.Common.Balance.Balance.ServerQuestBalance.InitializeStates(_questContext);
        }

        public PublicProfile Public { get; private set; }

        public PrivateProfile Profile { get; private set; }

        public Session Session { get; set; }

        /// <summary>
        /// Server-side items (rating) the profile handed on.
        /// </summary>
        public ItemStorage ServerItems { get; } = new ItemStorage();

        /// <summary>
        /// A new player's profile, made by the project's own code: the balance's default maps, a
        /// hero with the default skills, the start resources and the start army.
        /// </summary>
        private static PrivateProfile NewProfile()
        {
            var balance = Heroes.Common.Balance.Balance.CommonBalance;
            var profile = new PrivateProfile();
            profile.MapManager.InitNew();
            profile.ResetHero();
            profile.Add("start", balance.StartResources);
            profile.GetArmyComponent<RaidArmyComponent>().ArmyContainer = new ArmySquad(balance.StartHeroArmy);
            return profile;
        }

        public void Update(Time time)
        {
            if (time > Profile.CurrentThinkTime)
                Profile.Update(time);
        }

        /// <summary>
        /// The ads of the day (the economics' MaxAdsPerDay), once a day of the profile's time.
        /// </summary>
        public void RefillAds()
        {
            var counters = Profile.Counters;
            if (counters.AdsLastUpdateTime.Days >= Profile.CurrentThinkTime.Days)
                return;
            counters.AdsAvailable = Heroes.Common.Balance.Balance.CommonBalance.Economics.MaxAdsPerDay;
            counters.AdsLastUpdateTime = Profile.CurrentThinkTime;
        }

        #region IGameContext
        public PrivateProfile GetPrivateProfile()
        {
            return Profile;
        }

        public IQuestExecutionContext GetQuestExecutionContext()
        {
            return _questContext;
        }

        public int EnemyRaidSearchAttempts { get; set; }
        #endregion

        #region ISystemContext
        public void AddScoreToGameEvent(GameEventData gameEventData, string group, int scoreToAdd)
        {
            AddGameEventScore(gameEventData, group, scoreToAdd);
        }

        public void AddServerSideItem(Item item, int count)
        {
            ServerItems.Add(item, count);
        }

        public void LogStatistics(string msg)
        {
            log.Debug(Public.Id + ": " + msg);
        }

        public void OnHeroLevelUp(int newLevel)
        {
            log.Info(Public.Id + " hero level " + newLevel);
        }

        public void UpdateDynamicProfileInDatabase()
        {
        }
        #endregion
    }
}

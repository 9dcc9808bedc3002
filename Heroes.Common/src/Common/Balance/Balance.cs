/*
 * Loads the game's balance data from an IBalanceStorage into typed containers, links them through
 * a shared BalanceDataIndex, and exposes them through a process-wide instance that Initialize
 * stores. Reload creates a fresh index and container list and fetches each named container through
 * LoadAsync, which calls AfterLoad and records the container. It then probes numbered PvE maps
 * until one is missing, builds the shared index and then each container's own index, and finally
 * cross-checks unit references. Save writes the same names back after calling BeforeSave on each
 * container. Every static accessor except Instance dereferences the stored instance, so they throw
 * until Initialize has run.
 */
namespace Heroes.Common.Balance
{
    using System.Collections.Generic;

    using Heroes.Common.Balance.GameEvents;
    using Heroes.Common.Balance.Quests;
    using Heroes.Common.Balance.Skills;
    using Heroes.Common.Tools;

    public class Balance
    {

        /// <summary>
        /// Keys are built from these prefixes: map 3 is stored under "PveMaps/PveMap_3" and gets
        /// scene "PveMap_3". The folder prefix plus "PveMap_3" gives that same key, so the string
        /// lookup expects the scene-style name without the folder.
        /// </summary>
        const string _pveMapFolderPrefix    = "PveMaps/";
        const string _pveMapBalancePrefix   = "PveMaps/PveMap_";
        const string _pveMapScenePrefix     = "PveMap_";

        IBalanceStorage _storage;

        /// <summary>
        /// Every container returned by LoadAsync during the current Reload, PvE maps included; each
        /// gets BuildSelfIndex once loading is done.
        /// </summary>
        List<IBalanceDataContainer>             _dataContainers;

        private BalanceDataIndex                _dataIndex;

        CommonBalance                           _commonBalance;

        GameEventsBalance                           _eventBalance;

        MapObjectsCommonBalance                 _resourceProduction;

        UnitsBalanceDataCollection              _unitsBalance;

        ArmySlotsBalance                        _armySlotsBalance;

        PredefinedArmyCollection                _predefinedArmy;

        ZoneBalanceDataCollection               _zonesBalance;

        ShopDataCollection                      _shopBalance;

        QuestBalance                            _quests;

        ServerQuestBalance                          _serverQuests;

        HeroLevelsCollection                    _heroLevels;

        SkillManager                            _skills;

        GamblingGameBalance                     _gamblingGameBalance;

        PushNotificationsBalance                _pushNotificationsBalance;


        /// <summary>
        /// Keyed by the full balance id ("PveMaps/PveMap_N"), which is also the storage name Save
        /// writes each map back under.
        /// </summary>
        Dictionary<string, PveMap>              _pveMaps;

        public bool IsLoading   => _isLoading;

        bool                                    _isLoading = false;

        public static bool IncludeDisabled { get; set; }

        static Balance                          _balance;       

        bool _includeServerSideBalance = false;

        /// <summary>
        /// The instance is stored in _balance before Reload because Reload reads
        /// MapObjectsCommonBalance, UnitsBalance and CommonBalance through the static accessors,
        /// which resolve through _balance.
        /// </summary>
        public static void Initialize(IBalanceStorage storage, bool includeServerSide = true)
        {
            _balance                = new Balance(includeServerSide);
            _balance._storage       = storage;
            _balance.Reload();
        }

        public static Balance Instance                          => _balance;
        public static CommonBalance CommonBalance               => _balance._commonBalance;
        public static GameEventsBalance GameEventsBalance   => _balance._eventBalance;
        public static MapObjectsCommonBalance MapObjectsCommonBalance  => _balance._resourceProduction;
        public static UnitsBalanceDataCollection UnitsBalance   => _balance._unitsBalance;
        public static ArmySlotsBalance ArmySlotsBalance         => _balance._armySlotsBalance;
        public static PredefinedArmyCollection PredefinedArmy   => _balance._predefinedArmy;
        public static ZoneBalanceDataCollection ZonesBalance    => _balance._zonesBalance;
        public static QuestBalance QuestBalance                 => _balance._quests;
        public static ServerQuestBalance ServerQuestBalance         => _balance._serverQuests;
        public static HeroLevelsCollection HeroLevels           => _balance._heroLevels;
        public static SkillManager SkillBalance                 => _balance._skills;
        public static ShopDataCollection ShopBalance            => _balance._shopBalance;
        public static GamblingGameBalance GamblingGameBalance   => _balance._gamblingGameBalance;
        public static PushNotificationsBalance PushNotificationsBalance     => _balance._pushNotificationsBalance;
        public static BalanceDataIndex DataIndex                => _balance._dataIndex;

        /// <summary>
        /// Looks up "PveMaps/PveMap_" plus the number; returns null when that map was not loaded.
        /// </summary>
        public static PveMap GetPveMapBalance(int mapId)
        {
            PveMap map;

            _balance._pveMaps.TryGetValue(_pveMapBalancePrefix + mapId.ToString(), out map);

            return map;
        }

        /// <summary>
        /// Expects an id like "PveMap_3", which the folder prefix turns into the stored key;
        /// returns null if absent.
        /// </summary>
        public static PveMap GetPveMapBalance(string mapId)
        {
            PveMap map;

            _balance._pveMaps.TryGetValue(_pveMapFolderPrefix + mapId, out map);

            return map;
        }

        public static int GetPveMapBalanceCount()
        {
            return _balance._pveMaps.Count;
        }

        /// <summary>
        /// Per instance, so subscriptions made on one Balance see only messages published on that
        /// same Balance.
        /// </summary>
        MessageBoxArg1<IQuestExecutionContext>  _msgBox = new MessageBoxArg1<IQuestExecutionContext>();

        /// <summary>
        /// Sets only the server-side flag; Initialize supplies the storage and runs Reload.
        /// </summary>
        Balance(bool includeServerSide)
        {
            _includeServerSideBalance = includeServerSide;
        }

        /// <summary>
        /// Always includes server-side data and loads immediately, but does not replace the
        /// instance returned by the static accessors.
        /// </summary>
        public Balance(IBalanceStorage storage)
        {
            _includeServerSideBalance = true;
            _storage    = storage;

            Reload();
        }

        public void Publish<TMessage>(IQuestExecutionContext context, TMessage msg)
        {
            _msgBox.Publish(context, msg);
        }

        public Heroes.Common.Tools.MessageBox.ISubscription Subscribe<TMessage>(System.Action<IQuestExecutionContext, TMessage> onMsg)
        {
            return _msgBox.Subscribe(onMsg);
        }

        public void Reload()
        {
            _isLoading      = true;

            // Both the index and the container list must be new before any LoadAsync, since
            // LoadAsync passes _dataIndex to AfterLoad and appends to _dataContainers.
            _dataIndex      = new BalanceDataIndex();

            _dataContainers = new List<IBalanceDataContainer>();

            _commonBalance          = LoadAsync<CommonBalance>("CommonBalance");
            _shopBalance            = LoadAsync<ShopDataCollection>("Shop");
            _unitsBalance           = LoadAsync<UnitsBalanceDataCollection>("UnitsBalance");
            _resourceProduction     = LoadAsync<MapObjectsCommonBalance>("MapObjectsCommonBalance");
            _armySlotsBalance       = LoadAsync<ArmySlotsBalance>("ArmySlotsBalance");
            _predefinedArmy         = LoadAsync<PredefinedArmyCollection>("PredefinedArmyBalance");
            _zonesBalance           = LoadAsync<ZoneBalanceDataCollection>("ZonesBalance");
            _quests                 = LoadAsync<QuestBalance>("Quests");

            // Without server-side data these two fields are not loaded and keep their earlier
            // values, which are null on a new instance.
            if (_includeServerSideBalance)
            {
                _serverQuests           = LoadAsync<ServerQuestBalance>("ServerQuests");
                _eventBalance               = LoadAsync<GameEventsBalance>("GameEventsBalance");
            }
            

            _heroLevels             = LoadAsync<HeroLevelsCollection>("HeroLevels");
            _skills                 = LoadAsync<SkillManager>("Skills");
            _gamblingGameBalance    = LoadAsync<GamblingGameBalance>("GamblingGameBalance");
            _pushNotificationsBalance = LoadAsync <PushNotificationsBalance>("PushNotificationsBalance");

            _pveMaps                = new Dictionary<string, PveMap>();

            // Tries PveMap_0, PveMap_1, and so on up to 999 without forcing, and stops at the
            // first id storage cannot supply. If maps 0–4 and 6 exist, only 0–4 load.
            for (int i = 0; i < 1000; ++i)
            {
                string balanceId    = _pveMapBalancePrefix + i.ToString();
                string sceneName    = _pveMapScenePrefix + i.ToString();


                PveMap pveMap       = LoadAsync<PveMap>(balanceId, false);

                if (pveMap == null)
                    break;

                _pveMaps[balanceId]             = pveMap;
                _pveMaps[balanceId].MapId       = i;
                _pveMaps[balanceId].SceneName   = sceneName;
            }

            // Runs only after every container has called AfterLoad with this index; each
            // container's self-index is built afterwards.
            _dataIndex.BuildIndex();

            foreach (var container in _dataContainers)
                container.BuildSelfIndex();

            foreach (var d in MapObjectsCommonBalance.Data)
            {
                if (d.UnitsUnlock != null)
                {
                    // Iterates over a copy so that Remove does not alter the collection being
                    // enumerated. Unit ids with no UnitsBalance entry are dropped.
                    foreach (var unit in d.UnitsUnlock.ToArray())
                    {
                        if (UnitsBalance.GetData(unit) == null)
                            d.UnitsUnlock.Remove(unit);
                    }
                }
            }

            foreach (var unit in _unitsBalance.Data)
            {
                if (unit.MagicSchool != MagicSchool.None)
                    unit.MagicSchoolHeroSkill = _skills.GetData("magic_school_" + unit.MagicSchool.ToString().ToLowerInvariant());
            }

            // Loading is marked finished before the conversion calls below, so if one of them
            // throws, IsLoading already reads false and the new data stays in place.
            _isLoading = false;

            // Economic calculated in game check
            CommonBalance.Economics.ConvertResourcesToPremium(14400);
            CommonBalance.Economics.ConvertResourcesToPremium(19200);
            CommonBalance.Economics.ConvertResourcesToPremium(24000);
            CommonBalance.Economics.ConvertResourcesToPremium(31200);
            CommonBalance.Economics.ConvertResourcesToPremium(38400);
            CommonBalance.Economics.ConvertResourcesToPremium(45600);
            CommonBalance.Economics.ConvertResourcesToPremium(52800);
            CommonBalance.Economics.ConvertResourcesToPremium(60000);
            CommonBalance.Economics.ConvertResourcesToPremium(72000);
            CommonBalance.Economics.ConvertResourcesToPremium(134400);
            CommonBalance.Economics.ConvertResourcesToPremium(192000);
            CommonBalance.Economics.ConvertResourcesToPremium(249600);
            CommonBalance.Economics.ConvertResourcesToPremium(307200);
            CommonBalance.Economics.ConvertResourcesToPremium(364800);
            CommonBalance.Economics.ConvertResourcesToPremium(422400);
            CommonBalance.Economics.ConvertResourcesToPremium(480000);
        }

        public void Save()
        {
            Save(_storage);
        }
        
        /// <summary>
        /// Uses the same storage names Reload loads from. Server-side containers are written only
        /// when that flag is set, matching how they were loaded.
        /// </summary>
        public void Save(IBalanceStorage storage)
        {
            Save("CommonBalance",                   _commonBalance, storage);
            Save("MapObjectsCommonBalance",         _resourceProduction, storage);
            Save("UnitsBalance",                    _unitsBalance, storage);
            Save("ArmySlotsBalance",                _armySlotsBalance, storage);
            Save("PredefinedArmyBalance",           _predefinedArmy, storage);
            Save("Quests",                          _quests, storage);
            Save("HeroLevels",                      _heroLevels, storage);
            Save("Skills",                          _skills, storage);
            Save("Shop",                            _shopBalance, storage);
            Save("GamblingGameBalance",             _gamblingGameBalance, storage);
            Save("PushNotificationsBalance",        _pushNotificationsBalance, storage);

            if (_includeServerSideBalance)
            {
                Save("GameEventsBalance", _eventBalance, storage);
                Save("ServerQuests", _serverQuests, storage);
            }


            // Each map goes back under its full "PveMaps/PveMap_N" key.
            foreach (var obj in _pveMaps)
                Save(obj.Key, obj.Value, storage);
        }

        /// <summary>
        /// BeforeSave runs on the container before the storage serializes it.
        /// </summary>
        void Save(string name, IBalanceDataContainer data, IBalanceStorage storage)
        {
            data.BeforeSave();

            storage.Save(name, data);
        }

        /// <summary>
        /// Loads synchronously from _storage. If the data is present, it calls AfterLoad with the
        /// current index. If it is missing and force is set, it uses a new T without calling
        /// AfterLoad. If it is missing and force is not set, it returns default(T) without
        /// recording anything, which the PvE map loop treats as the end of the sequence.
        /// </summary>
        public T LoadAsync<T>(string name, bool force = true) where T : IBalanceDataContainer, new()
        {
            IBalanceDataContainer data = _storage.Load(name, typeof(T));

            if (data != null)
                data.AfterLoad(_dataIndex);
            else if (force)
                data = new T();
            else
                return default(T);

            // Forced defaults are recorded too, so they also receive BuildSelfIndex.
            _dataContainers.Add(data);

            return (T)data;
        }
    }
}

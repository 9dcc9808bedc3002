using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Map;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Newtonsoft.Json;

namespace Heroes.Common.Game
{
	/// <summary>
	/// The player's own profile, the same on the client and the server: items, the two maps with
	/// their components, the hero, counters, quests and shop states. It travels as JSON in
	/// EnterTheGameEvent; Initialize must run after it is loaded, and Update moves its clock.
	/// Capacity is not saved: the storages add it when the maps are initialized.
	/// </summary>
	public class PrivateProfile
	{
		/// <summary>
		/// One entry per unit type of the balance: the unit at the player's upgrade level, whether
		/// a map object unlocks it for hire, the highest level those objects allow and the object
		/// where it is upgraded.
		/// </summary>
		public class UnitUpgrade
		{
			public UnitBalanceData UnitBalanceData;
			public int MaxLevel;
			public bool Unlocked;
			public NetworkId UpgNetId;
		}

		/// <summary>
		/// Push notification balance id to on/off.
		/// </summary>
		[JsonArray]
		public class PushNotificationSettingsDict : Dictionary<int, bool>
		{
		}

		[JsonArray]
		private class UnitUpgradeLevelsDict : Dictionary<string, int>
		{
		}

		[JsonProperty("items")]
		private ItemStorage _items = new ItemStorage();

		[JsonProperty("mapManager")]
		private MapManager _mapManager = new MapManager();

		[JsonProperty("hero")]
		private Hero.Hero _hero = new Hero.Hero();

		[JsonProperty("counters")]
		private UserProfileCounters _counters = new UserProfileCounters();

		[JsonProperty("dailyQuestManager")]
		private DailyQuestManager _dailyQuestManager = new DailyQuestManager();

		[JsonProperty("questStateManager")]
		private QuestStateManager _questStateManager = new QuestStateManager();

		[JsonProperty("pveMapsStates")]
		private PveMapsStates _pveMapsStates = new PveMapsStates();

		[JsonProperty("enemyRaidManager")]
		private EnemyRaidManager _enemyRaidManager = new EnemyRaidManager();

		[JsonProperty("shopItems")]
		private Dictionary<int, ShopItemState> _shopItems = new Dictionary<int, ShopItemState>();

		[JsonProperty("gifts")]
		private List<Gift> _gifts = new List<Gift>();

		[JsonProperty("unitActivationStates")]
		private List<UnitActivationState> _unitActivationStates = new List<UnitActivationState>();

		[JsonProperty("unitUpgradeLevels")]
		private UnitUpgradeLevelsDict _unitUpgradeLevels = new UnitUpgradeLevelsDict();

		[JsonProperty("pushNotificationSettings")]
		private PushNotificationSettingsDict _pushNotificationSettings = new PushNotificationSettingsDict();

		private ItemStorage _capacity = new ItemStorage();
		private Time _currentThinkTime;
		private QuestExecutionContext _questContext;

		[JsonProperty("vipStatusDeactivationTime")]
		public int VipStatusDeactivationTime { get; set; }

		[JsonProperty("shieldDeactivationTime")]
		public int ShieldDeactivationTime { get; set; }

		[JsonProperty("lastGuaranteedShieldLength")]
		public int LastGuaranteedShieldLength { get; set; }

		[JsonProperty("onlineBattlesBetTier")]
		public int OnlineBattlesBetTier { get; set; }

		[JsonProperty("freeGamblingGameNextRefreshTime")]
		public Time FreeGamblingGameNextRefreshTime { get; set; }

		[JsonProperty("gamblingGamesPlayed")]
		public int GamblingGamesPlayed { get; set; }

		public long ProfileId { get; private set; }

		public ISystemContext SystemContext { get; private set; }

		public Time CurrentThinkTime { get { return _currentThinkTime; } }

		public ItemStorage Items { get { return _items; } }

		public ItemStorage Capacity { get { return _capacity; } }

		public MapManager MapManager { get { return _mapManager; } }

		public Hero.Hero Hero { get { return _hero; } }

		public UserProfileCounters Counters { get { return _counters; } }

		public DailyQuestManager DailyQuestManager { get { return _dailyQuestManager; } }

		public QuestStateManager QuestStateManager { get { return _questStateManager; } }

		public PveMapsStates PveMapsStates { get { return _pveMapsStates; } }

		public EnemyRaidManager EnemyRaidManager { get { return _enemyRaidManager; } }

		public Dictionary<int, ShopItemState> ShopItems { get { return _shopItems; } }

		public List<Gift> Gifts { get { return _gifts; } }

		public List<UnitActivationState> UnitActivationStates { get { return _unitActivationStates; } }

		public PushNotificationSettingsDict PushNotificationSettings { get { return _pushNotificationSettings; } }

		/// <summary>
		/// The clan castle's reserve, where units that clan members donate are kept.
		/// </summary>
		public ArmyReserveComponent DonatedArmyComponent
		{
			get { return GetArmyComponent<ArmyReserveComponent>(); }
		}

		public ArmyReserve DonatedArmy
		{
			get { return DonatedArmyComponent != null ? DonatedArmyComponent.ArmyContainer : null; }
		}

		public WeakEvent<ApplyProfileDataEvent.UnitData> _onDonatedUnitReceived;
		public event WeakEvent<ApplyProfileDataEvent.UnitData>.EventDelegate OnDonatedUnitReceived
		{
			add
			{
				if (_onDonatedUnitReceived == null)
				{
					_onDonatedUnitReceived = new WeakEvent<ApplyProfileDataEvent.UnitData>();
				}
				_onDonatedUnitReceived.Add(value);
			}
			remove
			{
				_onDonatedUnitReceived.Remove(value);
			}
		}

		/// <summary>
		/// Binds the loaded profile to the side it runs on and starts its maps at the given time.
		/// The map manager must have been loaded or made with InitNew before.
		/// </summary>
		public void Initialize(ISystemContext systemContext, long id, Time time, MapMode mode)
		{
			SystemContext = systemContext;
			ProfileId = id;
			_currentThinkTime = time;
			_capacity = new ItemStorage();
			_questContext = new QuestExecutionContext(this, null);

			_dailyQuestManager.Initialize(this);
			_pveMapsStates.Initialize(this);
			_enemyRaidManager.Initialize(this);

			_mapManager.UserProfile = this;
			_mapManager.Initialize(time, mode);

			_enemyRaidManager.Update();
			_enemyRaidManager.OnLogin();
		}

		/// <summary>
		/// Moves the profile's clock to the given time; the map components think for every event
		/// due by then.
		/// </summary>
		public void Update(Time time)
		{
			_currentThinkTime = time;
			_mapManager.Update(time);
			_enemyRaidManager.Update();
		}

		/// <summary>
		/// Stored items are capped by the storages' capacity, where one is set for them. Rating is
		/// kept by the server, not in the profile.
		/// </summary>
		public void Add(string cause, ItemStorage items)
		{
			var stat = new StatisticsBuilder("tr").Append("cs", cause);
			foreach (var pair in items.Items)
			{
				if (pair.Key == CurrencyItem.Rating)
				{
					if (SystemContext != null)
						SystemContext.AddServerSideItem(pair.Key, pair.Value);
				}
				else
				{
					_items.Add(pair.Key, pair.Value);
				}
				stat.Append(pair.Key.ToString(), pair.Value);
			}
			_items.LimitToCapacity(_capacity);
			LogStatistics(stat, false);
			Publish(new ItemsChanged { Items = items, StatisticsCause = cause });
		}

		/// <summary>
		/// True when the items fit into the free space of the storages.
		/// </summary>
		public bool CanAdd(ItemStorage items)
		{
			var after = _items.Clone().Add(items);
			foreach (var pair in _capacity.Items)
			{
				if (items.GetItemCount(pair.Key) > 0 && after.GetItemCount(pair.Key) > pair.Value)
					return false;
			}
			return true;
		}

		public bool Spend(string cause, ItemStorage items)
		{
			return Spend(items, stat => stat.Append("cs", cause));
		}

		/// <summary>
		/// Takes the items only when all of them are there; otherwise nothing changes and it
		/// returns false. The statistics line gets what stat appends.
		/// </summary>
		public bool Spend(ItemStorage items, Action<StatisticsBuilder> stat)
		{
			if (!_items.IsEnough(items))
				return false;
			_items.Subtract(items);

			var builder = new StatisticsBuilder("tr");
			stat(builder);
			foreach (var pair in items.Items)
			{
				if (builder.Get(pair.Key.ToString()) == null)
					builder.Append(pair.Key.ToString(), -pair.Value);
			}
			LogStatistics(builder, false);
			Publish(new ItemsChanged { Items = items.Clone().Multiply(-1), StatisticsCause = builder.Get("cs") as string });
			return true;
		}

		public void AddExp(int exp)
		{
			int level = _hero.Level;
			_hero.AddExp(exp);
			Publish(new ExpEarned { Exp = exp });
			if (_hero.Level > level && SystemContext != null)
				SystemContext.OnHeroLevelUp(_hero.Level);
		}

		/// <summary>
		/// Back to a level 1 hero with the default skills.
		/// </summary>
		public void ResetHero()
		{
			_hero.Reset();
			_hero.SetupDefaultSkills();
		}

		/// <summary>
		/// Tells the quests and score counters listening on the balance's message box.
		/// </summary>
		private void Publish<TMessage>(TMessage msg)
		{
			if (_questContext != null && Balance.Balance.Instance != null)
				Balance.Balance.Instance.Publish(_questContext, msg);
		}

		/// <summary>
		/// The given line, with the profile id when withProfile is set, goes to the side's log.
		/// </summary>
		public void LogStatistics(StatisticsBuilder stat, bool withProfile)
		{
			if (withProfile)
				stat.Append("pid", ProfileId);
			if (SystemContext != null)
				SystemContext.LogStatistics(stat.ToString());
		}

		/// <summary>
		/// The first component of the type on either map, or null.
		/// </summary>
		public T GetArmyComponent<T>() where T : class, IComponent
		{
			if (_mapManager.NetManagerIndex == null)
				return null;
			return _mapManager.NetManagerIndex.FindComponents<T>().FirstOrDefault();
		}

		public ArmySquad GetArmy<T>() where T : class, IComponent, IArmy
		{
			var component = GetArmyComponent<T>();
			return component != null ? component.GetArmyContainer() as ArmySquad : null;
		}

		/// <summary>
		/// A unit type never upgraded is at level 1.
		/// </summary>
		public int GetUnitUpgradeLevel(string unitType)
		{
			int level;
			return _unitUpgradeLevels.TryGetValue(unitType, out level) ? level : 1;
		}

		public void SetUnitUpgradeLevel(string unitType, int level)
		{
			_unitUpgradeLevels[unitType] = level;
		}

		public Dictionary<string, UnitUpgrade> GetAvailableUnitsUpgrades()
		{
			var result = new Dictionary<string, UnitUpgrade>();
			foreach (var data in Balance.Balance.UnitsBalance.Data)
			{
				if (!result.ContainsKey(data.Type))
				{
					result.Add(data.Type, new UnitUpgrade
					{
						UnitBalanceData = Balance.Balance.UnitsBalance.GetData(data.Type, GetUnitUpgradeLevel(data.Type))
					});
				}
			}

			if (_mapManager.NetManagerIndex == null)
				return result;
			foreach (var typeLevel in _mapManager.NetManagerIndex.FindComponents<TypeLevelComponent>())
			{
				if (typeLevel.BalanceData == null || typeLevel.BalanceData.UnitsUnlock == null)
					continue;
				foreach (var unitId in typeLevel.BalanceData.UnitsUnlock)
				{
					var unit = Balance.Balance.UnitsBalance.GetData(unitId);
					UnitUpgrade upgrade;
					if (unit == null || !result.TryGetValue(unit.Type, out upgrade))
						continue;
					upgrade.Unlocked = true;
					if (unit.Level > upgrade.MaxLevel)
					{
						upgrade.MaxLevel = unit.Level;
						upgrade.UpgNetId = typeLevel.NetObject.NetId;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The army's capacity, and the power of the units the player can hire at their upgrade
		/// levels.
		/// </summary>
		public EstimatedPower EstimatePower(ArmyType type)
		{
			IArmy army;
			switch (type)
			{
				case ArmyType.Online:
					army = GetArmyComponent<OnlineArmyComponent>();
					break;
				case ArmyType.Fort:
				case ArmyType.Defence:
					army = GetArmyComponent<FortArmyComponent>();
					break;
				default:
					army = GetArmyComponent<RaidArmyComponent>();
					break;
			}

			var power = new EstimatedPower();
			if (army != null)
				power.Capacity = army.GetArmyCapacity();
			foreach (var upgrade in GetAvailableUnitsUpgrades().Values)
			{
				if (upgrade.Unlocked && upgrade.UnitBalanceData != null)
					power.UnitsPower += upgrade.UnitBalanceData.EstimatedPower;
			}
			return power;
		}
	}
}

/*
 * Binds a map object to its balance entry through a stored integer id that is looked up on every
 * BalanceData read. DoLevelUp moves the object to the same type's entry one level higher. It
 * grants experience, syncs the BoostComponent, notifies ILevelChanged siblings and level-up
 * subscribers, and asks the system context to update the profile for the home town.
 * UpdateBoostComponentExistance keeps a BoostComponent present exactly when the current balance
 * multiplier is non-zero.
 */
using log4net;
using Heroes.Common.Balance;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game.Map
{
    public class TypeLevelComponent : Component
    {
        public static readonly ILog log = LogManager.GetLogger(typeof(TypeLevelComponent));

        #region Private Fields
        [JsonProperty("mapObjectId")]
        int _mapObjectId;
        #endregion

        #region Public Properties

        [JsonIgnore]
        public MapObjectData BalanceData
        {
            get
            {
                return Balance.Balance.MapObjectsCommonBalance.GetData(_mapObjectId);
            }
            set
            {
                // Clearing stores id 0, which Initialize treats as no entry rather than a missing
                // one.
                if (value != null)
                {
                    _mapObjectId = value.GetId();
                }
                else
                {
                    _mapObjectId = 0;
                }
            }
        }
        #endregion

        #region Events
        WeakEvent<TypeLevelComponent> _onLevelUpEvent;
        public event WeakEvent<TypeLevelComponent>.EventDelegate OnLevelUpEvent
        {
            add
            {
                if (_onLevelUpEvent == null)
                {
                    _onLevelUpEvent = new WeakEvent<TypeLevelComponent>();
                }
                _onLevelUpEvent.Add(value);
            }
            remove
            {
                _onLevelUpEvent.Remove(value);
            }
        }
        #endregion

        #region Public Methods
        public void DoLevelUp()
        {
            Map map = NetObject.Manager.UserData as Map;
            // A level 3 object looks up level 4. If there is no such entry it is at its top level,
            // and the method returns without granting experience or changing anything.
            MapObjectData data = Balance.Balance.MapObjectsCommonBalance.GetData(BalanceData.Type, BalanceData.Level + 1);
            if (data != null)
            {
                // The experience granted is the Exp of the level being left, read before
                // BalanceData is switched.
                map.UserProfile.AddExp(BalanceData.Exp);
            }
            else
            {
                return;
            }

            BalanceData = data;

            // Done before listeners run, so they see the components that fit the new level.
            UpdateBoostComponentExistance();

            foreach (IComponent component in NetObject.Components)
            {
                ILevelChanged levelChanged = component as ILevelChanged;
                if (levelChanged != null)
                {
                    // Level - 1 is the level just left, because the new entry was found at the old
                    // level + 1.
                    levelChanged.OnLevelChanged(BalanceData.Level - 1, BalanceData.Level);
                }
            }

            if (_onLevelUpEvent != null)
            {
                _onLevelUpEvent.Raise(this);
            }

            // The database update is limited to the home town and runs only when the profile has a
            // system context.
            if (NetObject == map.UserProfile.MapManager.HomeTown && map.UserProfile.SystemContext != null)
            {
                map.UserProfile.SystemContext.UpdateDynamicProfileInDatabase();
            }
        }
        #endregion

        public override void Initialize(NetworkObject obj)
        {
            base.Initialize(obj);
            // A non-zero id that balance no longer resolves is logged; the component stays in
            // place with a null BalanceData.
            if (_mapObjectId != 0 && BalanceData == null)
            {
                log.Error("missing map object id: " + _mapObjectId);
            }
        }
                #region NetworkFramework.Component overrides
        public override void Activate()
        {
            base.Activate();
        }

        public override void Think(Time time)
        {
            base.Think(time);
        }
        #endregion

        public void UpdateBoostComponentExistance()
        {
            BoostComponent boostComponent = NetObject.GetComponent<BoostComponent>();
            // A zero multiplier means this level has no boost, so an existing BoostComponent is
            // removed; otherwise one is added if absent.
            if (BalanceData.BoostMultiplier != 0.0m)
            {
                if (boostComponent == null)
                {
                    NetObject.AddComponent<BoostComponent>();
                }
            }
            else
            {
                if (boostComponent != null)
                {
                    NetObject.RemoveComponent(boostComponent);
                }
            }
        }
    }
}

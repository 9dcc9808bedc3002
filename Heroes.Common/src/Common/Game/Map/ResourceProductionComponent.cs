/*
 * Accumulates resources that a map object produces per hour, up to its balance capacity. The
 * stored counts are a snapshot taken at _lastGenerationTime; Amount adds production since then,
 * including part of the current hour, and trims the snapshot at capacity. The rate comes from
 * balance data, multiplied while a boost is running or ending, then scaled by the hero's
 * resources_production_speed skill effect. Collect, boost changes, governance skill changes and
 * ownership changes settle or reset the snapshot, so a new rate only counts from that moment.
 */
using System.Collections.Generic;

using log4net;

using Heroes.Common.Balance;
using Heroes.Common.Balance.Skills;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;


namespace Heroes.Common.Game.Map
{
    public class ResourceProductionComponent : Component, IOwnerChanged, IBoostChanged
    {
        static readonly ILog log = LogManager.GetLogger(typeof(ResourceProductionComponent));

        #region Private Fields
        [JsonProperty("count")]
        ItemStorage _storage = new ItemStorage();

        [JsonProperty("lastGenerationTime")]
        Time _lastGenerationTime;

        bool _boostEnding;
        #endregion

        #region Private Methods
        /// <summary>
        /// Folds only whole elapsed hours into storage and advances _lastGenerationTime by exactly
        /// those hours, so the partial hour keeps accruing. At 10 per hour with 2.5h elapsed, 20 is
        /// added and the time moves 2h.
        /// </summary>
        private void RecomputeTimer()
        {
        	MapObjectData data = NetObject.GetComponent<TypeLevelComponent>().BalanceData;
        	Time timeDelta = CurrentThinkTime - _lastGenerationTime;

        	foreach (KeyValuePair<Item, int> pair in ComputeFinalProduction().Items)
        	{
        		_storage.SetItemCount (pair.Key, _storage.GetItemCount(pair.Key) + pair.Value * timeDelta.Hours);
        	}

        	_lastGenerationTime = Time.FromSeconds (_lastGenerationTime.Seconds + timeDelta.Hours * Time.SecondsInHour);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reports the fill ratio of the first capacity item with a positive maximum and ignores
        /// the rest: 50 stored against 200 gives 0.25. With no such item it returns 0.
        /// </summary>
        public float GetAmountPercent()
        {
            ItemStorage amount = Amount;
            ItemStorage capacity = Capacity;

            float fullness = 0;

            foreach( KeyValuePair< Item, int > items in capacity.Items )
            {
                int currentAmount = amount.GetItemCount( items.Key );
                int maxAmount = items.Value;
                if ( maxAmount <= 0 )
                {
                    continue;
                }

                fullness = (float)currentAmount / maxAmount;

                break;
            }

        	return fullness;
        }

        #endregion

        #region Public Properties
        public ItemStorage Capacity
        {
            get
            {
                return NetObject.GetComponent<TypeLevelComponent>().BalanceData.ProductionCapacity;
            }
        }

        public ItemStorage GetBalanceProduction ()
        {
        	MapObjectData data = NetObject.GetComponent<TypeLevelComponent> ().BalanceData;
        	ItemStorage productionPerHour = data.ProductionPerHour;

			BoostComponent boostComponent = NetObject.GetComponent<BoostComponent> ();
			// _boostEnding keeps the boosted rate for the settlement run at expiry, when the end
			// time equals the current time and is no longer in the future. The balance storage is
			// cloned before multiplying so the shared data is not changed.
			if (boostComponent != null && (boostComponent.BoostEndTime > CurrentThinkTime || _boostEnding)) {
        		productionPerHour = productionPerHour.Clone ().Multiply (data.BoostMultiplier);
        	}

        	return productionPerHour;
        }

        public ItemStorage ComputeFinalProduction ()
        {
        	ItemStorage production = new ItemStorage ();

        	Map map = NetObject.Manager.UserData as Map;

        	foreach (KeyValuePair<Item, int> pair in GetBalanceProduction().Items)
        	{
	        	// The skill effect scales each item and the cast truncates: a rate of 7 with a
	        	// modifier of 0.15 gives 8.05, stored as 8.
	        	decimal modifier = Balance.Balance.SkillBalance.GetData ("resources_production_speed").GetEffect<decimal>( map.UserProfile.Hero );
	        	int finalValue = (int)( (decimal)pair.Value * (1.0m + modifier) );

        		production.SetItemCount (pair.Key, finalValue);
        	}

        	return production;
        }

        public ItemStorage Amount
        {
            get
            {
            	ItemStorage amount = new ItemStorage ();

            	if (_storage == null)
            	{
            		return amount;
            	}

            	MapObjectData data = NetObject.GetComponent<TypeLevelComponent> ().BalanceData;

            	Time timeDelta = CurrentThinkTime - _lastGenerationTime;

            	foreach (KeyValuePair<Item, int> pair in ComputeFinalProduction().Items)
            	{
            		int value = _storage.GetItemCount (pair.Key);

            		// Whole hours and the floored share of the current hour are added separately.
            		// Stored 5, a rate of 10 and 5400s elapsed give 5 + 10 + 1800*10/3600 = 20.
            		value += timeDelta.Hours * pair.Value;
            		value += timeDelta.Seconds % Time.SecondsInHour * pair.Value / Time.SecondsInHour;

            		// Reading Amount has a side effect. When the total passes capacity, the
            		// surplus is removed from the stored snapshot, so later reads start from the
            		// cap; with a cap of 100 and a total of 120, storage drops by 20 and 100 is
            		// returned.
            		int overCount = value - data.ProductionCapacity.GetItemCount(pair.Key);
            		if ( overCount > 0 )
            		{
            			_storage.SetItemCount(pair.Key, _storage.GetItemCount(pair.Key) - overCount);
            			value = data.ProductionCapacity.GetItemCount(pair.Key);
            		}

            		amount.SetItemCount (pair.Key, value);
            	}

            	return amount;
            }
        }

        public bool Collect(ItemStorage items)
        {
        	ItemStorage amount = Amount;

        	foreach (KeyValuePair<Item, int> item in items.Items)
        	{
        		// Every requested item is checked before anything is deducted, so a failed collect
        		// leaves storage unchanged; zero or negative entries are ignored.
        		if (item.Value > 0 && item.Value > amount.GetItemCount(item.Key)) {
        			return false;
        		}
        	}

        	foreach (KeyValuePair<Item, int> item in items.Items)
        	{
        		if (item.Value > 0)
        		{
        			// Deductions come off the snapshot, which can briefly go below zero when the
        			// request includes unsettled production; RecomputeTimer then adds the whole
        			// hours that production represents.
        			_storage.SetItemCount(item.Key, _storage.GetItemCount(item.Key) - item.Value);
        		}
        	}

			Map map = NetObject.Manager.UserData as Map;
        	map.UserProfile.Counters.CollectedResources.Add (items);

        	RecomputeTimer ();

        	return true;
        }

        /// <summary>
        /// Empties storage and restarts accrual from the current think time.
        /// </summary>
        public void Reset()
        {
            _lastGenerationTime = CurrentThinkTime;
            _storage = new ItemStorage();
        }

        /// <summary>
        /// Sets the snapshot and its timestamp directly; the passed storage object is kept as the
        /// live storage.
        /// </summary>
        public void Setup(Time time, ItemStorage storage)
        {
        	_lastGenerationTime = time;
        	_storage = storage;
        }

        #endregion

		#region NetworkFramework.Component overrides
		public override void Activate ()
		{
			base.Activate ();
        	Map map = Manager.UserData as Map;
            if (map.UserProfile != null) 
        	{
	        	// Before a governance skill level changes, production is settled at the old
	        	// modifier. The NetObject check skips components that have since been detached.
	        	map.UserProfile.Hero.BeforeSkillLevelChangedEvent += delegate(Skill skill) {
	        		if (NetObject != null && skill.GetEdid () == "governance") {
	        			UpdateToNow ();
	        		}
	        	};
        	}
		}
		#endregion

		#region Private Methods
		void UpdateToNow()
		{
			// Amount already includes the partial hour and the capacity trim, so the snapshot
			// captures everything up to now before the clock restarts.
			_storage = Amount;
            _lastGenerationTime = CurrentThinkTime;
		}
		#endregion

		#region IOwnerChanged implementation
		// Resource production always resets on owner state change, i.e. capture.
        void IOwnerChanged.OnOwnerChanged ()
        {
        	Reset();
        }
        #endregion
		#region IBoostChanged implementation

		public void OnBoostAboutToChange ()
		{
			// Settles production at the pre-boost rate before a lapsed boost restarts and raises
			// the rate.
			UpdateToNow ();
		}

		public void OnBoostChanged (BoostComponent boostComponent, Time boostEndBefore, Time boostEndNow)
		{
			// The boost ends now, when it no longer counts: the interval it ran settles at its rate.
			if (boostEndNow == CurrentThinkTime)
			{
				_boostEnding = true;
				UpdateToNow ();
				// Cleared straight away so that later reads use the unboosted rate.
				_boostEnding = false;
			}
		}

		#endregion
    }
}

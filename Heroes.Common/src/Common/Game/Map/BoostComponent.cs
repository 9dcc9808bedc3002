/*
 * Tracks a timed production boost on a map object. ActivateBoost extends an end time by the
 * balance-defined duration; if the boost has already lapsed, it first restarts from the current
 * think time. It then schedules a think at the new end. Sibling components that implement
 * IBoostChanged are told before a lapsed boost restarts and after every change, and weak-event
 * subscribers are raised after them. Duration and multiplier are read from the
 * TypeLevelComponent's balance data on each access, so they follow the object's current level.
 */
using log4net;
using Heroes.Common.Balance;
using Newtonsoft.Json;

namespace Heroes.Common.Game.Map
{
	public class BoostComponent : NetworkFramework.Component
	{
		static readonly ILog log = LogManager.GetLogger (typeof(BoostComponent));

		#region Private Fields
		[JsonProperty ("boostEndTime")]
		NetworkFramework.Time _boostEndTime;

		public NetworkFramework.Time BoostStartTime
		{
			get
			{
				// Derived rather than stored: end time minus one current duration. With an end of
				// 10h and a duration of 4h this gives 6h. After two stacked 4h activations from 0
				// it gives 4h, the start of the latest extension.
				return _boostEndTime - NetObject.GetComponent<TypeLevelComponent> ().BalanceData.BoostDuration;
			}
		}
		#endregion

		#region Public Properties
		public NetworkFramework.Time BoostEndTime
		{
			get { return _boostEndTime; }
		}

		public decimal BoostMultiplier
		{
			get { return NetObject.GetComponent<TypeLevelComponent>().BalanceData.BoostMultiplier; }
		}

		public static decimal ConvertBoostToPercent(decimal multiplier)
		{
			// Turns a speed multiplier into the fraction of time saved: 2.0 gives 0.5 and 1.25
			// gives 0.2. A zero multiplier makes the decimal division throw DivideByZeroException.
			return 1.0m - 1.0m / multiplier;
		}
		#endregion

		#region Events

		WeakEvent<BoostComponent> _boostChangedEvent;
		public event WeakEvent<BoostComponent>.EventDelegate BoostChangedEvent
		{
			add
			{
				if (_boostChangedEvent == null)
				{
					_boostChangedEvent = new WeakEvent<BoostComponent>();
				}
				_boostChangedEvent.Add(value);
			}
			remove
			{
				_boostChangedEvent.Remove(value);
			}
		}
		#endregion

		#region Public Methods
		public void ActivateBoost ()
		{
			NetworkFramework.Time boostDuration = NetObject.GetComponent<TypeLevelComponent> ().BalanceData.BoostDuration;

			// Only a lapsed boost restarts from now; an active one is lengthened from its current
			// end, so activations stack. Listeners are warned before the end time moves so they
			// can settle elapsed values at the old rate.
			if (_boostEndTime < CurrentThinkTime) {
				NotifyBoostAboutToChange ();

				// boost is not active, reset it
				_boostEndTime = CurrentThinkTime;
			}

			_boostEndTime += boostDuration;

			// The argument is the end before this call. Starting at 12h with a 4h duration, the
			// end becomes 16h and 12h is passed; for a lapsed boost the old end is the current
			// think time.
			NotifyBoostChanged (_boostEndTime - boostDuration);
			Reactivate ();
		}

		void Reactivate ()
		{
			// Only a boost that ends in the future is rescheduled, so Think is called at its end
			// time; a lapsed boost needs no wake-up.
			if (_boostEndTime > CurrentThinkTime) {
				// Boost effect is still valid. Need to reactivate think processing in order to update listeners.
				RemoveFromThink ();
				AddToThink (_boostEndTime);
			}
		}
		#endregion

		#region NetworkFramework.Component overrides
		public override void Activate ()
		{
			base.Activate ();

			// Rescheduling is skipped while the map has no user profile attached.
			if ( (Manager.UserData as Map).UserProfile != null )
			{
				Reactivate ();
			}
		}

		public override void Think (NetworkFramework.Time time)
		{
			base.Think (time);
			// Fires only on the think scheduled for the end time. At that moment the old and new
			// end are equal to the current time, which listeners use to recognise expiry.
			if (time == _boostEndTime) 
			{
				NotifyBoostChanged (_boostEndTime);
			}
		}
		#endregion

		#region Private Methods

		void NotifyBoostAboutToChange ()
		{
			foreach (NetworkFramework.IComponent component in NetObject.Components) 
			{
				IBoostChanged boostChanged = component as IBoostChanged;
				if (boostChanged != null) 
				{
					boostChanged.OnBoostAboutToChange ();
				}
			}
		}

		void NotifyBoostChanged (NetworkFramework.Time boostEndBefore)
		{
			foreach (NetworkFramework.IComponent component in NetObject.Components) 
			{
				IBoostChanged boostChanged = component as IBoostChanged;
				if (boostChanged != null) 
				{
					boostChanged.OnBoostChanged (this, boostEndBefore, _boostEndTime);
				}
			}

			if (_boostChangedEvent != null)
			{
				_boostChangedEvent.Raise(this);
			}
		}
		#endregion
	}
}

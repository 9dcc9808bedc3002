/*
 * Base class for timed contracts on a network object. A run starts at _startTime and lasts
 * GetLength minus _acceleratedTime; when that time is reached, Think calls DoFinish, which logs
 * statistics, runs the subclass's OnFinish and raises OnFinishedEvent. Reset only starts a run at
 * the current think time and credits VIP acceleration and, when the subclass opts in, boost
 * acceleration; callers then use Activate to schedule the think at the finish time. OnVipExtended
 * and OnBoostChanged credit more time for the added period and reschedule the think. The static
 * helpers turn resources and time into premium prices.
 */
using System;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Newtonsoft.Json;
using Component = Heroes.Common.NetworkFramework.Component;
using Time = Heroes.Common.NetworkFramework.Time;

namespace Heroes.Common.Game.Map
{
	public abstract class ContractBase : Component, IForceFinish, ICancelContract, IBoostChanged
	{
		[JsonProperty( "startTime" )]
		private Time _startTime;

		[JsonProperty("slotId")]
		public int SlotId { get; set; }

		[JsonProperty( "acceleratedTime" )]
		private Time _acceleratedTime;

		private WeakEvent<NetworkObject> _onFinishedEvent;

		public event WeakEvent<NetworkObject>.EventDelegate OnFinishedEvent
		{
			add
			{
				if( _onFinishedEvent == null )
					_onFinishedEvent = new WeakEvent<NetworkObject>();
				_onFinishedEvent.Add( value );
			}
			remove
			{
				_onFinishedEvent.Remove( value );
			}
		}

		private WeakEvent<NetworkObject> _onCanceledEvent;

		public event WeakEvent<NetworkObject>.EventDelegate OnCanceledEvent
		{
			add
			{
				if( _onCanceledEvent == null )
					_onCanceledEvent = new WeakEvent<NetworkObject>();
				_onCanceledEvent.Add( value );
			}
			remove
			{
				_onCanceledEvent.Remove( value );
			}
		}

		/// <summary>
		/// Share of the overlapping time credited while VIP is active; the base returns zero, so it
		/// credits nothing for VIP.
		/// </summary>
		public virtual Decimal GetVipAcceleration()
		{
			return Decimal.Zero;
		}

		public virtual bool UseBoostAcceleration()
		{
			return false;
		}

		public abstract Time GetLength();

		protected abstract void OnFinish();

		public abstract ItemStorage GetOriginalPrice();

		public Time GetFinalLength()
		{
			// Example: a 600s contract with 120s of acceleration ends 480s after _startTime.
			return GetLength() - _acceleratedTime;
		}

		protected virtual bool IsEnabled()
		{
			return true;
		}

		public virtual void AddStatisticsData( StatisticsBuilder builder )
		{
			if (SlotId != 0)
			    builder.Append( "slt", SlotId );
		}

		public static ItemStorage ComputeInstantPrice( ItemStorage price, Time length )
		{
			// Resources and time are both converted to premium and summed before the discount is
			// applied. Any nonzero price is kept at 1 or more. Example: 10 premium with a 0.25
			// discount gives (int)7.5 = 7.
			int priceInPremium = CurrencyItem.ResourcesToPremium( price );
			priceInPremium += CurrencyItem.TimeToPremium( length );
			if( priceInPremium != 0 )
			{
				priceInPremium = ( int ) ( priceInPremium * ( 1.0m - Balance.Balance.CommonBalance.InstantDiscount ) );
				priceInPremium = Math.Max( 1, priceInPremium );
			}
			return new ItemStorage( CurrencyItem.Premium, priceInPremium );
		}

		public static ItemStorage ComputeExtraSlotPrice( Time length )
		{
			int priceInPremium = CurrencyItem.TimeToPremium( length );
			priceInPremium = ( int ) ( priceInPremium * ( 1.0m - Balance.Balance.CommonBalance.ExtraSlotDiscount ) );
			// Unlike the instant price, the floor of 1 applies even when the time converts to zero
			// premium.
			priceInPremium = Math.Max( 1, priceInPremium );
			return new ItemStorage( CurrencyItem.Premium, priceInPremium );
		}

		public static ItemStorage ComputeForceFinishPrice( Time length )
		{
			// No discount and no minimum are applied here.
			int priceInPremium = CurrencyItem.TimeToPremium( length );
			return new ItemStorage( CurrencyItem.Premium, priceInPremium );
		}

		public float GetProgress()
		{
			Time passed = CurrentThinkTime - _startTime;
			// Elapsed time divided by final length; for example, 120s into a 480s run gives 0.25.
			return ( float ) passed.Seconds / ( float ) GetFinalLength().Seconds;
		}

		public Time GetTimeLeft()
		{
			// A component that is not attached to an object reports no time left.
			if( NetObject == null )
				return Time.FromSeconds( 0 );

			Time timePassed = CurrentThinkTime - _startTime;
			Time timeLeft = GetFinalLength() - timePassed;
			// Clamped at zero, so a contract that is past its end but has not yet had its think
			// reports 0 rather than a negative time.
			if( timeLeft.Seconds < 0 )
				timeLeft = Time.FromSeconds( 0 );

			return timeLeft;
		}

		public void Reset()
		{
			_startTime = CurrentThinkTime;
			// Acceleration is cleared so credit from an earlier run does not carry into this one.
			_acceleratedTime = Time.FromSeconds( 0 );

			Map map = NetObject.Manager.UserData as Map;
			if ( map.UserProfile != null )
			{
				// VIP still active: the span from now until VIP ends is credited at
				// GetVipAcceleration.
				if ( map.UserProfile.VipStatusDeactivationTime - map.UserProfile.CurrentThinkTime.Seconds > 0 )
				    AccelerateTime( map.UserProfile.CurrentThinkTime, Time.FromSeconds(map.UserProfile.VipStatusDeactivationTime), GetVipAcceleration(), false );

				if ( UseBoostAcceleration() )
				{
					BoostComponent boostComponent = NetObject.GetComponent<BoostComponent>();
					// A boost is credited only while its end time is still ahead of the current
					// think time.
					if ( boostComponent != null && boostComponent.BoostEndTime > CurrentThinkTime )
					{
						decimal accelPercent = BoostComponent.ConvertBoostToPercent( boostComponent.BoostMultiplier );
						AccelerateTime( map.UserProfile.CurrentThinkTime, boostComponent.BoostEndTime, accelPercent, false );
					}
				}
			}
		}

		public void OnVipExtended( Time duration )
		{
			Map map = NetObject.Manager.UserData as Map;
			if( map.UserProfile != null )
			{
				// The VIP period used to end duration seconds earlier, so only the newly added
				// span is credited, and the think moves to the new finish time.
				Time accelBefore = Time.FromSeconds(map.UserProfile.VipStatusDeactivationTime) - duration;
				Time accelNow = Time.FromSeconds(map.UserProfile.VipStatusDeactivationTime);
				AccelerateTime( accelBefore, accelNow, GetVipAcceleration(), true );
			}
		}

		/// <summary>
		/// Nothing is needed before a boost change; OnBoostChanged credits acceleration after the
		/// change.
		/// </summary>
		public void OnBoostAboutToChange()
		{
		}

		public void OnBoostChanged( BoostComponent boostComponent, Time boostEndBefore, Time boostEndNow )
		{
			if( UseBoostAcceleration() )
			{
				decimal accelPercent = BoostComponent.ConvertBoostToPercent( boostComponent.BoostMultiplier );
				AccelerateTime( boostEndBefore, boostEndNow, accelPercent, true );
			}
		}

		/// <summary>
		/// Credits the overlap between the accelerator window and the contract's full-length run,
		/// counted from now at the earliest, multiplied by the percent. Example: the contract ends
		/// at 1000, now is 400, the window is 300 to 700, and the percent is 0.5: min(700,1000) -
		/// max(300,400) = 300, so 150s are credited.
		/// </summary>
		private void AccelerateTime( Time acceleratorEndBefore, Time acceleratorEndNow, decimal accelarationPercent,
			bool reactivate )
		{
			Time contractEnd = _startTime + GetLength();
			int acceleratedIntervalLength = Math.Min( acceleratorEndNow.Seconds, contractEnd.Seconds ) -
											Math.Max( acceleratorEndBefore.Seconds, CurrentThinkTime.Seconds );
			if( acceleratedIntervalLength > 0 )
			{
				_acceleratedTime += Time.FromSeconds( ( int ) ( acceleratedIntervalLength * accelarationPercent ) );
				// Reset passes false because Activate follows it; the extension handlers pass true
				// so the scheduled think moves.
				if( reactivate ) 
					Reactivate();
			}
		}

		public void Reactivate()
		{
			// The old think is removed first, so only the new finish time stays scheduled.
			RemoveFromThink();
			Map map = Manager.UserData as Map;
			if( map.UserProfile != null && IsEnabled() )
				AddToThink( _startTime + GetFinalLength() );
		}

		public override void Activate()
		{
			base.Activate();

			Map map = Manager.UserData as Map;
			if( map.UserProfile != null && IsEnabled() )
				AddToThink( _startTime + GetFinalLength() );
			// The map manager is told on every activation that has a profile, even when the
			// contract is disabled.
			if( map.UserProfile != null )
				map.UserProfile.MapManager.SpawnOnContractActivated( this );
		}

		public override void Think( Time time )
		{
			base.Think( time );

			// The finish is checked against the time passed in, so a think that comes before the
			// finish time does nothing.
			if( IsEnabled() && _startTime + GetFinalLength() <= time )
				DoFinish();
		}

		public virtual void ForceFinish()
		{
			DoFinish();
		}

		public virtual Time GetForceFinishTimeLeft()
		{
			return GetTimeLeft();
		}

		void ICancelContract.Cancel()
		{
			StatisticsBuilder builder = new StatisticsBuilder( "ctc" );
			AddStatisticsData( builder );
			( Manager.UserData as Map ).UserProfile.LogStatistics( builder, false );

			// The owner is captured before RemoveComponent, so OnCanceledEvent still receives the
			// object the contract belonged to.
			NetworkObject owner = NetObject;
			NetObject.RemoveComponent( this );
			if( _onCanceledEvent != null )
				_onCanceledEvent.Raise( owner );
		}

		private void DoFinish()
		{
			StatisticsBuilder builder = new StatisticsBuilder( "cte" );
			AddStatisticsData( builder );
			( Manager.UserData as Map ).UserProfile.LogStatistics( builder, false );
			// The owner is captured before OnFinish, so the event gets it even if OnFinish changes
			// the component's attachment.
			NetworkObject owner = NetObject;
			OnFinish();
			if( _onFinishedEvent != null )
				_onFinishedEvent.Raise( owner );
		}
	}
}

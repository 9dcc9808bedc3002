/*
 * Keeps a queue of items with counts and builds them one unit at a time as a timed contract, where
 * one contract run covers one unit of the head item. Subclasses supply the build time per item and
 * react when a unit is built. ChangeQueue adds or removes counts and restarts the timer with Reset
 * then Activate whenever a different entry becomes the head. OnFinish and ForceFinish remove one
 * unit at a time through ChangeQueue.
 */
using System.Collections.Generic;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Newtonsoft.Json;
using Component = Heroes.Common.NetworkFramework.Component;
using Time = Heroes.Common.NetworkFramework.Time;

namespace Heroes.Common.Game.Map
{
	public abstract class BuildQueueBase : ContractBase
	{
		[JsonProperty( "queue" )]
		private List<BuildQueueElem> _queue = new List<BuildQueueElem>();

		public List<BuildQueueElem> BuildQueue
		{
			get
			{
				return _queue;
			}
		}

		public Time GetTotalTimeLeft()
		{
			if( _queue.Count == 0 )
				return Time.FromSeconds( 0 );

			// The head's current unit counts only its remaining time, and its other units count at
			// full build time. Example: a head of 3 units at 10s with 4s left, then 2 units at 5s,
			// gives 4 + 10*2 + 5*2 = 34s.
			Time totalTime = GetTimeLeft() + GetBuildTime( _queue[ 0 ].Item ) * ( _queue[ 0 ].Count - 1 );
			for( int index = 1; index < _queue.Count; index ++ )
				totalTime += GetBuildTime( _queue[ index ].Item ) * _queue[ index ].Count;
			return totalTime;
		}

		protected abstract Time GetBuildTime( Item item );

		protected abstract void OnItemBuilt( Item item );

		public int GetItemCount( Item item )
		{
			for( int index = 0; index < _queue.Count; index ++ )
			{
				if( _queue[ index ].Item == item )
					return _queue[ index ].Count;
			}
			return 0;
		}

		public void ChangeQueue( Item item, int count )
		{
			for( int index = 0; index < _queue.Count; index ++ )
			{
				if( _queue[ index ].Item == item )
				{
					// count can be negative; when the sum reaches zero or less, the entry is
					// removed.
					int newCount = _queue[ index ].Count + count;
					if( newCount > 0 )
					{
						_queue[ index ] = new BuildQueueElem { Item = item, Count = newCount };
					}
					else
					{
						_queue.RemoveAt( index );
						// Removing the head makes the next entry the head, so the timer restarts
						// for it; removing any other entry leaves the running build alone.
						if( index == 0 && _queue.Count > 0 )
						{
							Reset();
							Activate();
						}
					}
					return;
				}
			}
			// A count of zero or less for an item that is not queued changes nothing.
			if( count > 0 )
			{
				bool wasEmpty = _queue.Count == 0;
				_queue.Add( new BuildQueueElem { Item = item, Count = count } );
				if( wasEmpty )
				{
					Reset();
					Activate();
				}
			}
		}

		public override Time GetLength()
		{
			if( BuildQueue.Count > 0 )
				return GetBuildTime( BuildQueue[ 0 ].Item );
			return Time.FromSeconds( 0 );
		}

		protected override void OnFinish()
		{
			OnItemBuilt( _queue[ 0 ].Item );
			Item builtItem = _queue[ 0 ].Item;
			ChangeQueue( builtItem, -1 );
			// If the head still has units left, ChangeQueue did not restart the timer, so the run
			// for the next unit starts here.
			if( _queue.Count > 0 && _queue[ 0 ].Item == builtItem )
			{
				Reset();
				Activate();
			}
		}

		protected override bool IsEnabled()
		{
			return _queue.Count > 0;
		}

		public override void ForceFinish()
		{
			// Builds every remaining unit at once, calling OnItemBuilt once per unit in queue
			// order.
			while( _queue.Count > 0 )
			{
				OnItemBuilt( _queue[ 0 ].Item );
				ChangeQueue( _queue[ 0 ].Item, -1 );
			}
		}

		public override Time GetForceFinishTimeLeft()
		{
			return GetTotalTimeLeft();
		}
	}
}

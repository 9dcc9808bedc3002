/*
 * Schedules IThinkable objects to run at given times and keeps the clock they see. Update(time)
 * runs the due events, then sets the clock to time.
 */
using System;
using Heroes.Common.Tools;

namespace Heroes.Common.NetworkFramework
{
	internal class TimeEventQueue
	{
        public TimeEventQueue(Time time)
        {
            currentTime_ = time;
        }

        private struct TimeEvent : IComparable<TimeEvent>
		{
			public Time Time;
            public IThinkable Thinkable;

            public int CompareTo(TimeEvent other)
            {
                return Time.CompareTo(other.Time);
            }
		}

		public Time CurrentThinkTime { get { return currentTime_; } }

		public void AddToThink(IThinkable thinkable, Time time)
		{
            queue_.Enqueue(new TimeEvent() { Time = time, Thinkable = thinkable });
		}

        public void RemoveFromThink(IThinkable thinkable)
        {
            // Drops every pending entry for that thinkable, however many were added.
            queue_.RemoveAll(x => x.Thinkable == thinkable);
        }

		/// <summary>
		/// Moves the clock to each event's own time before its Think call, so CurrentThinkTime
		/// shows when the event was due. The loop peeks again after each call, so an event added
		/// during Think for a time up to the target can still run in this Update. It stops at the
		/// first event later than time.
		/// </summary>
		public void Update(Time time)
		{
			while (queue_.Count > 0)
			{
                TimeEvent top = queue_.Peek();

                if (top.Time.CompareTo(time) > 0)
					break;

                var timeEvent = queue_.Dequeue();
                AdvanceTime(timeEvent.Time);

                timeEvent.Thinkable.Think(currentTime_);
			}

            AdvanceTime(time);
		}

        private void AdvanceTime(Time time)
        {
            currentTime_ = time;
        }

		private Time currentTime_;
		private PriorityQueue<TimeEvent> queue_ = new PriorityQueue<TimeEvent>();
	}
}

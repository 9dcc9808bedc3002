using System;
using Heroes.Common.Game;
using Newtonsoft.Json;
using log4net;

namespace Heroes.Common.Balance.GameEvents
{
	/// <summary>
	/// event balance data object
	/// </summary>
	public class GameEventsBalance : GenericBalanceHolder<GameEventData>
	{
		#region serializable
		/// <summary>
		/// schedule window start
		/// </summary>
		[JsonProperty("scheduleWindowStart")]
		public TimeSpan ScheduleWindowStart { get; set; }

		/// <summary>
		/// schedule window end
		/// </summary>
		[JsonProperty("scheduleWindowEnd")]
		public TimeSpan ScheduleWindowEnd { get; set; }

		/// <summary>
		/// max overlapped events
		/// </summary>
		[JsonProperty("maxOverlappedEvents")]
		public int MaxOverlappedEvents { get; set; }

		/// <summary>
		/// max events in history
		/// </summary>
		[JsonProperty("maxEventsInHistory")]
		public int MaxEventsInHistory { get; set; }

		/// <summary>
		/// min townhall level
		/// </summary>
		[JsonProperty("minTownhallLevel")]
		public int MinTownhallLevel { get; set; }

		#endregion

		private static readonly ILog log = LogManager.GetLogger(typeof(GameEventsBalance));

		/// <summary>
		/// The base index is built first. Then each event's counter is activated with the event
		/// itself as score receiver. An event without a counter is only logged, stays in Data, and
		/// never receives score. Rebuilding reactivates counters; Activate drops the previous
		/// subscription first.
		/// </summary>
		public override void BuildSelfIndex()
		{
			base.BuildSelfIndex();
			foreach (var gameEventData in Data)
			{
				if (gameEventData.ScoreCounter != null)
				{
					gameEventData.ScoreCounter.Activate(gameEventData);
				}
				else
				{
					log.Error(string.Format("event {0} hasn't any ScoreCounter", gameEventData.Edid));
				}
			}
		}

		/// <summary>
		/// A replaced event's counter stops feeding it score.
		/// </summary>
		protected override void OnDataRemoved(GameEventData data)
		{
			if (data.ScoreCounter != null)
			{
				data.ScoreCounter.Deactivate();
			}
		}
	}
}

using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game.Map
{
	/// <summary>
	/// A running contract that can be finished at once, for premium or an ad.
	/// </summary>
	public interface IForceFinish
	{
		int SlotId { get; }
		void ForceFinish();
		Time GetTimeLeft();
		void AddStatisticsData(StatisticsBuilder statBuilder);
	}
}

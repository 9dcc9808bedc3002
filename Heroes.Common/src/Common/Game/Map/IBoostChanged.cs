using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Game.Map
{
	/// <summary>
	/// Told before and after the boost of its map object changes.
	/// </summary>
	public interface IBoostChanged
	{
		void OnBoostAboutToChange();
		void OnBoostChanged(BoostComponent boostComponent, Time boostEndBefore, Time boostEndNow);
	}
}

/*
 * A contract that can be cancelled, with the price originally paid for it.
 */
namespace Heroes.Common.Game.Map
{
	public interface ICancelContract
	{
		void Cancel();
		ItemStorage GetOriginalPrice();
	}
}

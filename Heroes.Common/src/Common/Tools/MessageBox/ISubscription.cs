namespace Heroes.Common.Tools.MessageBox
{
	/// <summary>
	/// Handle of a subscription to a message box (quest messages). Not the global ISubscription,
	/// which is a handle of a network event subscription.
	/// </summary>
	public interface ISubscription
	{
		/// <summary>
		/// Stops further delivery to the subscriber.
		/// </summary>
		void Unsubscribe();
	}
}

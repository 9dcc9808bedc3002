/// <summary>
/// subscription handle
/// </summary>
public interface ISubscription
{
	/// <summary>
	/// Stops further delivery to the subscriber.
	/// </summary>
	void Unsubscribe();
}

/*
 * Numbers the reasons a client connection can end; None is zero, the enum's default value.
 */
namespace Heroes.Client.NetworkClient
{
	/// <summary>
	/// reason of disconnection
	/// </summary>
	public enum DisconnectCause
	{
		None					= 0,
		FatalErrorException		= 1,
		ConnectionProblem		= 2,
		ConnectionLost			= 3,
		ExceptionAtServer		= 4,
		ClientOutdated			= 5,
		AuthDataExpired			= 6
	}
}

/// <summary>
/// Holds the user id that a social bridge reports for the signed-in account.
/// </summary>
public class AccountInfo
{
    public string UserId;
}

/// <summary>
/// Holds a social user's numeric id, first and last name, and avatar URL.
/// </summary>
public class SocialUserInfo
{
    public long UserId;
    public string FirstName;
    public string LastName;

    public string AvatarUrl;
}

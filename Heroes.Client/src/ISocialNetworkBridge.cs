using System;
using System.Collections.Generic;

/// <summary>
/// The calls SocialNetwork makes into one social network's plugin (VK, Google Play).
/// </summary>
public interface ISocialNetworkBridge
{
    void Login(Action<bool, string> onFinish);
    void Logout(Action<bool, string> onFinish);
    void GetToken(Action<string> onToken);
    bool IsLoggedIn();
    void GetInviteList(int offset, int count, Action<List<SocialUserInfo>> onResult);
    void Invite(long userId, Action onResult);
    void GetAccountInfo(Action<AccountInfo> onUserInfo);
    void GetUserInfo(long id, Action<SocialUserInfo> onUserInfo);
}

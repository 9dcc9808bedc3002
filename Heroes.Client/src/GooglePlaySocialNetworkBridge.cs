/*
 * Adapts Google Play Games sign-in to the bridge interface that SocialNetwork drives. Login and
 * the logged-in check go through Unity's Social local user, while sign-out and server auth codes
 * go through PlayGamesPlatform. GetToken remembers the last code it handed out in a static field,
 * so a cached code is returned only once and a fresh one is requested after that. Invite lists,
 * invites, and user and account info throw NotSupportedException.
 */
using System;
using GooglePlayGames;
using UnityEngine;
using System.Collections.Generic;

public class GooglePlaySocialNetworkBridge : ISocialNetworkBridge
{
    /// <summary>
    /// Last auth code handed to a caller. It is static, so every instance shares it.
    /// </summary>
    private static string lastAuthCode = string.Empty;

    public GooglePlaySocialNetworkBridge()
    {
    }

    public void Login(Action<bool, string> onFinish)
    {
        Social.localUser.Authenticate((bool success) => onFinish(success, string.Empty));
    }

    public void Logout(Action<bool, string> onFinish)
    {
        PlayGamesPlatform.Instance.SignOut();

        onFinish(true, string.Empty);
    }

    public void GetToken(Action<string> onToken)
    {
        Debug.Log("GetToken called");

        if (!IsLoggedIn())
        {
            Debug.Log("GetToken failed - not logged in");

            onToken(null);
            return;
        }

        var cachedAuthCode = PlayGamesPlatform.Instance.GetServerAuthCode();

        // For example, if the platform's cached code is "A" and lastAuthCode is empty, "A" is
        // returned. On the next call both are "A", so a new code is requested instead.
        if (!String.IsNullOrEmpty(cachedAuthCode) && lastAuthCode != cachedAuthCode)
        {
            lastAuthCode = cachedAuthCode;

            Debug.Log("server auth code recieved: " + cachedAuthCode);

            onToken(cachedAuthCode);

            return;
        }

        Debug.Log("calling RequestNewAuthCode");

        // A null or empty new code is reported to the caller as null, the same as when the user is
        // not logged in.
        PlayGamesPlatform.Instance.GetAnotherServerAuthCode(
            true,
            (string code) =>
            {
                lastAuthCode = code;

                if (!String.IsNullOrEmpty(lastAuthCode))
                {
                    Debug.Log("server auth code recieved: " + lastAuthCode);

                    onToken(lastAuthCode);
                }
                else
                {
                    Debug.Log("server auth code recieve failed");

                    onToken(null);
                }
            }
        );
    }


    public bool IsLoggedIn()
    {
        return Social.localUser.authenticated;
    }


    public void GetInviteList(int offset, int count, Action<List<SocialUserInfo>> onResult)
    {
        throw new NotSupportedException();
    }

    public void Invite(long userId, Action onResult)
    {
        throw new NotSupportedException();
    }

    public void GetAccountInfo(Action<AccountInfo> onUserInfo)
    {
        throw new NotSupportedException();
    }

    public void GetUserInfo(long id, Action<SocialUserInfo> onUserInfo)
    {
        throw new NotSupportedException();
    }
}

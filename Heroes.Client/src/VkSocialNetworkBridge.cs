/*
 * Implements the social bridge on top of the VK Unity plugin. Login and Logout store the caller's
 * callback and subscribe to plugin events. The first handler to fire unsubscribes all handlers and
 * reports to that stored callback. Invite lists, invites and user lookups are VK API calls whose
 * JSON responses are parsed into SocialUserInfo, and user lookups are cached by id. The token and
 * account id come directly from the plugin's current token.
 */
using System;
using com.playGenesis.VkUnityPlugin;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class VkSocialNetworkBridge : ISocialNetworkBridge
{
    /// <summary>
    /// Only one callback is held, so a Login or Logout started before the previous one finishes
    /// replaces the earlier callback.
    /// </summary>
    private Action<bool, string> _onFinish;
    private CachedRequestQueue<SocialUserInfo> _userInfoCache = new CachedRequestQueue<SocialUserInfo>();

    public VkSocialNetworkBridge()
    {
    }

    private void OnFinishLogin()
    {
        // Removing every handler stops a later login or logout from firing this callback again.
        VkApi.VkApiInstance.LoggedIn -= OnFinishLogin;
        VkApi.VkApiInstance.LoggedOut -= OnFinishLogout;
        VkApi.VkApiInstance.AccessDenied -= OnAccessDenied;

        _onFinish(true, String.Empty);
    }


    private void OnAccessDenied(object o, Error error)
    {
        VkApi.VkApiInstance.LoggedIn -= OnFinishLogin;
        VkApi.VkApiInstance.LoggedOut -= OnFinishLogout;
        VkApi.VkApiInstance.AccessDenied -= OnAccessDenied;

        _onFinish(false, String.Empty);
    }

    private void OnFinishLogout()
    {
        VkApi.VkApiInstance.LoggedIn -= OnFinishLogin;
        VkApi.VkApiInstance.LoggedOut -= OnFinishLogout;
        VkApi.VkApiInstance.AccessDenied -= OnAccessDenied;
        _onFinish(true, String.Empty);
    }


    public void Login(Action<bool, string> onFinish)
    {
        _onFinish = onFinish;

        VkApi.VkApiInstance.LoggedIn += OnFinishLogin;
        VkApi.VkApiInstance.AccessDenied += OnAccessDenied;
        VkApi.VkApiInstance.Login();
    }

    public void Logout(Action<bool, string> onFinish)
    {
        _onFinish = onFinish;

        VkApi.VkApiInstance.LoggedOut += OnFinishLogout;
        VkApi.VkApiInstance.Logout();
    }


    public void GetToken(Action<string> onToken)
    {
        onToken(VkApi.CurrentToken.access_token);
    }

    public bool IsLoggedIn()
    {
        return VkApi.VkApiInstance.IsUserLoggedIn;
    }

    private SocialUserInfo ParseUserInfo(JToken item)
    {
        // Uses photo_200 when the item has it and falls back to photo_100 otherwise.
        var photoUrlNode = item["photo_200"];

        string photoUrl;

        if (photoUrlNode != null)
        {
            photoUrl = photoUrlNode.Value<string>();
        }
        else
        {
            photoUrl = item["photo_100"].Value<string>();
        }

        // The id is read as an int and widened to long.
        var userInfo = new SocialUserInfo()
        {
            FirstName = item["first_name"].Value<string>(),
            LastName = item["last_name"].Value<string>(),
            UserId = item["id"].Value<int>(),

            AvatarUrl = photoUrl
        };

        return userInfo;
    }

    public void GetInviteList(int offset, int count, Action<List<SocialUserInfo>> onResult)
    {
        // Count and offset page through the invite list. The requested fields supply the photos
        // that ParseUserInfo reads.
        VKRequest request = new VKRequest()
        {
            url = string.Format("apps.getFriendsList?extended=1&type=invite&count={0}&offset={1}&fields=photo_200,photo_100", count, offset),

            CallBackFunction = (r) =>
            {
                // On a VK error the caller gets an empty list rather than no reply.
                if (SocialPanel.HandleVkError(r))
                {
                    onResult(new List<SocialUserInfo>());
                    return;
                }

                var result = new List<SocialUserInfo>();

                var responseNode = JObject.Parse(r.response);
                var itemsNode = responseNode["response"]["items"];

                foreach (JToken item in itemsNode)
                {
                    result.Add(ParseUserInfo(item));
                }

                onResult(result);
            }
        };

        VkApi.VkApiInstance.Call(request);
    }

    public void Invite(long userId, Action onResult)
    {
        VKRequest request = new VKRequest()
        {
            url = string.Format("apps.sendRequest?user_id={0}&text={1}&type=invite", userId, GameEngine.Localization.GetTextForce("social_friends_window/invite_text")),

            CallBackFunction = (r) =>
            {
                // On error onResult is never called, unlike in GetInviteList.
                if (SocialPanel.HandleVkError(r))
                    return;

                onResult();
            }
        };

        VkApi.VkApiInstance.Call(request);
    }

    public void GetAccountInfo(Action<AccountInfo> onUserInfo)
    {
        var accountInfo = new AccountInfo()
        {
            UserId = VkApi.CurrentToken.user_id
        };

        onUserInfo(accountInfo);
    }

    public void GetUserInfo(long id, Action<SocialUserInfo> onUserInfo)
    {
        // The id string is the cache key, so each user is fetched from VK once and concurrent
        // lookups of one id share a request. Lookups of different ids run one at a time.
        _userInfoCache.MakeCachedRequest(id.ToString(), (Action<SocialUserInfo> addResult) =>
        {
            VKRequest request = new VKRequest()
            {
                url = string.Format("users.get?user_ids={0}&fields=photo_200,photo_100", id),

                CallBackFunction = (r) =>
                {
                    if (SocialPanel.HandleVkError(r))
                    {
                        // The null result is cached too, so later lookups of this id also get
                        // null.
                        addResult(null);
                        return;
                    }

                    var responseNode = JObject.Parse(r.response);

                    // users.get returns an array, and only its first entry is used.
                    addResult(ParseUserInfo(responseNode["response"][0]));
                }
            };

            VkApi.VkApiInstance.Call(request);
        },
        (SocialUserInfo result) =>
        {
            onUserInfo(result);
        });
    }
}

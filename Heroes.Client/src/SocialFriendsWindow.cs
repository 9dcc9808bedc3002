/*
 * Paged list of VK invite candidates: Init hands OnRequestItems to a DynamicListScroller, which
 * asks for pages by offset and count. Each page waits for the invite list callback, then responds
 * with one filled prefab per user, plus a null entry when the page comes back short. Init is
 * called separately, as SocialPanel does after Run.
 */
using System.Collections;
using UnityEngine.UI;

public class SocialFriendsWindow : Window
{
    private MyScrollRect _scrollRect;
    private DynamicListScroller _dynamicListScroller;

    public void Init()
    {
        _dynamicListScroller = gameObject.RequireComponent<DynamicListScroller>();
        _dynamicListScroller.Init(OnRequestItems, 20, false, true);
    }

    private IEnumerator OnRequestItems(DynamicListScroller.Request request)
    {
        System.Collections.Generic.List<SocialUserInfo> users = null;
        bool finished = false;
        GameEngine.AuthManager.Vk.GetInviteList(
            request.Offset,
            request.Count,
            result => {
                users = result;
                finished = true;
            }
        );

        // Polls once per frame until the invite list callback has stored its result.
        while (!finished) {
            yield return new UnityEngine.WaitForEndOfFrame();
        }

        foreach (SocialUserInfo user in users) {
            UnityEngine.GameObject itemObj = Utils.Instantiate(gameObject, "Prefab");
            itemObj.RequireComponent<SocialUserInfoPanel>().Init(user);
            request.Respond(itemObj);
        }

        // Fewer users than requested means the list is exhausted, for example 7 returned for a
        // page of 20.
        if (request.Count > users.Count) {
            request.Respond(null); // End of list
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        _scrollRect = Utils.FindComponent<MyScrollRect>(gameObject, "ScrollRect");
    }

    public override void Run()
    {
        base.Run();
    }
}

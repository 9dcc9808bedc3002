/*
 * Social tab for VK: buttons sign in, sign out and unlink the profile on the server, open the
 * friends invite window, and join two community groups. InitSocialInfoPanel attaches a
 * SocialUserInfoPanel to VkEnabledPanel for the signed-in account, rebuilding it when forced.
 * JoinGroup chains VK API calls: account info, a membership check and, if the user is not a member
 * and confirms, a join request, opening the group page on success. OnUpdate toggles the signed-in
 * and signed-out panels from the current login state.
 */
using Newtonsoft.Json.Linq;
using Heroes.Common.Operations;
using UnityEngine;

public class SocialPanel : MonoBehaviour
{
    public void Init()
    {
        Utils.ApplyClickAction(
            gameObject,
            "VkDisabledButton",
            () => {
                if (!GameEngine.AuthManager.Vk.IsLoggedIn) {
                    GameEngine.AuthManager.Vk.SignIn((bool success) => {
                        // Runs whether or not sign-in succeeded; InitSocialInfoPanel returns early
                        // when still signed out.
                        InitSocialInfoPanel(true);
                    });
                }
            }
        );

        Utils.ApplyClickAction(
            gameObject,
            "VkEnabledButton",
            () => {
                GameEngine.AuthManager.Vk.SignOut(() => {                
                    // After VK sign-out, the server is told to unlink the VK provider from the
                    // profile.
                    GameManager.NetworkConnection.Protocol.SendBsonOperation(new UnlinkProfileRequest { AuthServiceProvider = AuthServiceProvider.VK });
                    InitSocialInfoPanel(true);
                });
            }
        );

        Utils.ApplyClickAction(
            gameObject,
            "InviteFriendsButton",
            () => {
                if (!GameEngine.AuthManager.Vk.IsLoggedIn) {
                    GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("vk/popup_message_sigin_required"), 2f);
                    return;
                }

                GameManager.WindowManager.Create<SocialFriendsWindow>("Windows/SocialFriendsWindow", wnd => {
                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.Run();
                    // Init follows Run so the scroller is set up on a running window.
                    wnd.Init();
                });
            }
        );

        Utils.ApplyClickAction(
            gameObject,
            "JoinDeedsOfHeroesGroupButton",
            () => JoinGroup("deedsofheroes")
        );

        Utils.ApplyClickAction(
            gameObject,
            "JoinVkGamesGroupButton",
            () => JoinGroup("vkgames")
        );

        InitSocialInfoPanel();
    }

    private void InitSocialInfoPanel(bool force = false)
    {
        // Only the signed-in state has account info to show.
        if (!GameEngine.AuthManager.Vk.IsLoggedIn) {
            return;
        }

        GameObject vkEnabledPanelObj = transform.ForceFindRec("VkEnabledPanel").gameObject;
        var userInfoPanel = vkEnabledPanelObj.GetComponent<SocialUserInfoPanel>();
        // An existing panel is kept unless force is set, in which case it is destroyed and
        // replaced so it shows the current account.
        if (userInfoPanel == null || force) {
            if (userInfoPanel != null) {
                Utils.Destroy(userInfoPanel);
            }
            vkEnabledPanelObj.AddComponent<SocialUserInfoPanel>().InitForCurrentAuth();
        }
    }

    /// <summary>
    /// Returns true, after showing the VK error message, when the request carries one; callers stop
    /// processing on true.
    /// </summary>
    public static bool HandleVkError(com.playGenesis.VkUnityPlugin.VKRequest request)
    {
        if (request.error != null && request.error.error_msg != null) {
            GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, request.error.error_msg, 2f);
            return true;
        }
        return false;
    }

    private void JoinGroup(string groupName)
    {
        if (!GameEngine.AuthManager.Vk.IsLoggedIn) {
            GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("vk/popup_message_sigin_required"), 2f);
            return;
        }

        // Every VK call needs a signed-in session, which is checked above.
        GameEngine.AuthManager.Vk.Bridge.GetAccountInfo(
            userInfo => {
                com.playGenesis.VkUnityPlugin.VKRequest vkRequest = new com.playGenesis.VkUnityPlugin.VKRequest {
                    url = string.Format("groups.isMember?group_id={0}&user_id={1}&extended=0", GameEngine.Localization.GetTextForce("vk/group_" + groupName + "_id"), userInfo.UserId),
                    CallBackFunction = request => {
                        if (HandleVkError(request)) return;

                        JObject result = JObject.Parse(request.response);
                        // The membership check answers 1 for a member, who is sent straight to the
                        // group page.
                        if ((int)result["response"] == 1) {
                            OpenGroup(groupName);
                        } else {
                            GameManager.WindowManager.Create<YesNoMessageBox>("SystemWindows/YesNoMessageBox", msgBox => {
                                msgBox.IsDeleteOnStop = true;
                                msgBox.IsModal = true;
                                msgBox.Run();
                                msgBox.Text = GameEngine.Localization.GetTextForce("vk/join_group_confirmation").Replace("%name%", GameEngine.Localization.GetTextForce("vk/group_" + groupName));
                                // Only a confirmed dialog sends the join request; a refusal ends
                                // the flow.
                                msgBox.OnCloseEvent += (bool yes) => {
                                    if (yes) {
                                        com.playGenesis.VkUnityPlugin.VKRequest vkRequest2 = new com.playGenesis.VkUnityPlugin.VKRequest {
                                            url = string.Format("groups.join?group_id={0}", int.Parse(GameEngine.Localization.GetTextForce("vk/group_" + groupName + "_id"))),
                                            CallBackFunction = request2 => {
                                                if (HandleVkError(request2)) return;
                                                OpenGroup(groupName);
                                            }
                                        };
                                        com.playGenesis.VkUnityPlugin.VkApi.VkApiInstance.Call(vkRequest2);
                                    }
                                };
                            });
                        }
                    }
                };
                com.playGenesis.VkUnityPlugin.VkApi.VkApiInstance.Call(vkRequest);
            }
        );
    }

    private void OpenGroup(string groupName)
    {
        // The group page address is built from the group name.
        Application.OpenURL(string.Format("https://vk.com/{0}", groupName));
    }

    private void UpdateGUI()
    {
        bool vkLoggedIn = GameEngine.AuthManager.Vk.IsLoggedIn;
        Utils.SetVisible(gameObject, "VkDisabledPanel", !vkLoggedIn);
        Utils.SetVisible(gameObject, "VkEnabledPanel", vkLoggedIn);

        // Re-checks the info panel each call, but it is only rebuilt when missing.
        InitSocialInfoPanel();
    }

    public void OnUpdate()
    {
        UpdateGUI();
    }
}

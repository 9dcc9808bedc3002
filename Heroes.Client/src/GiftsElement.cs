/*
 * Shows one gift in a list: the Gift setter fills the message and reward items, Init wires two
 * buttons, and Update re-checks expiry each frame. Both buttons send the same accept request,
 * keyed by the gift's position in the profile's gift list, then call the caller's deleteSelf.
 */
using System;
using Heroes.Common;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.UI;
using Time = Heroes.Common.NetworkFramework.Time;
public class GiftsElement : MonoBehaviour
{
    private Heroes.Common.Game.Gift _gift;
    private GiftsWindow _wnd;
    public Heroes.Common.Game.Gift Gift
    {
        get { return _gift; }
        set
        {
            _gift = value;
            // The text is written by the callback AutoCompleteText invokes with the completed
            // message.
            GameUtils.AutoCompleteText(GameManager.NetworkConnection, _gift.Message, _gift.Variables,
                txt => Utils.SetText(gameObject, "MessageText", txt));
            
            Utils.SetItemStorage(gameObject, "Reward", _gift.Items);
        }
    }

    public void Init(GiftsWindow wnd, Heroes.Common.Game.Gift gift, Action deleteSelf)
    {
        _wnd = wnd;
        Gift = gift;
        Action act = () =>
        {
            // The index is looked up at click time, so it is the gift's position in the profile
            // list when the button is pressed.
            int index = GameManager.NetworkConnection.PrivateProfile.Gifts.IndexOf(gift);
            GameUtils.PlayRewardSound(gift.Items);
            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(
                new AcceptGiftRequest {GiftId = index});
            deleteSelf();
        };

        Utils.ApplyClickAction(gameObject, "GetRewardButton", act);
        Utils.ApplyClickAction(gameObject, "RemoveButton", act);
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Panels are left untouched until a gift has been assigned.
        if (Gift != null)
        {
            UpdatePanels();
        }
    }

    private void UpdatePanels()
    {
        Time time = Gift.ExpirationTime - GameManager.NetworkConnection.CurrentThinkTime;
        // Zero seconds means no expiry, so both timer panels are hidden and only the reward button
        // shows.
        if (Gift.ExpirationTime.Seconds != 0)
        {
            // For example, expiration 100 and think time 40 leave 60, which shows the countdown
            // and reward button; at think time 120 the remainder is -20, which shows the expired
            // panel and remove button.
            if (time.Seconds > 0)
            {
                Utils.SetVisible(gameObject, "TimeLeftPanel", true);
                Utils.SetVisible(gameObject, "TimerExpiredPanel", false);       
                Utils.SetText(gameObject, "TimeLeft", Utils.FormatTime(time));
                
                Utils.SetVisible(gameObject, "GetRewardButton", true);
                Utils.SetVisible(gameObject, "RemoveButton", false);
            }
            else
            {
                Utils.SetVisible(gameObject, "TimeLeftPanel", false);
                Utils.SetVisible(gameObject, "TimerExpiredPanel", true);
        
                Utils.SetVisible(gameObject, "GetRewardButton", false);
                Utils.SetVisible(gameObject, "RemoveButton", true);
            }
        }
        else
        {
            Utils.SetVisible(gameObject, "TimeLeftPanel", false);
            Utils.SetVisible(gameObject, "TimerExpiredPanel", false);
            Utils.SetVisible(gameObject, "GetRewardButton", true);
            Utils.SetVisible(gameObject, "RemoveButton", false);
        }
    }
}

/*
 * Draws one event row, showing its scheduled, active or expired panel according to
 * CurrentThinkTime, and refreshes it every frame so timers count and the panel switches when the
 * event starts or ends. It also shows a small gift overview of the group's rewards. When
 * clickable, a click opens GameEventInfoWindow linked to ParentWnd; the info window itself uses
 * this component as a non-clickable header. _activePanel remembers which panel was filled last, so
 * the icon and name texts are requested again only when the state changes.
 */
using System;
using Heroes.Common;
using Heroes.Common.Game;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Time = Heroes.Common.NetworkFramework.Time;

public class GameEventListWindowElement : MonoBehaviour
{
    private GameEventData _eventData;
    private GameObject _activePanel;

    public Window ParentWnd { get; private set; }

    /// <summary>
    /// Init has to run before the first Update, because Update passes _eventData on to UpdateTexts.
    /// </summary>
    public virtual void Init(Window parentWnd, GameEventData data, bool clickable = true)
    {
        _eventData = data;
        ParentWnd = parentWnd;

        if (clickable)
        {
            Utils.ApplyClickAction(gameObject, delegate()
            {
                GameManager.WindowManager.Create<GameEventInfoWindow>("Windows/GameEventInfoWindow", wnd =>
                {
                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.Run();
                    wnd.Init(_eventData);
                    ParentWnd.RegisterLink(wnd);
                });
            });
        }
        

        UpdateTexts(_eventData);
        // The flag is inverted on purpose in the call: clickable list rows pass false, so their
        // gifts get no parent window, while the non-clickable header passes true, so its gifts are
        // given ParentWnd.
        FillRewardsOverview(!clickable);
    }

    private void UpdateTexts(GameEventData data)
    {
        var t = gameObject.transform;
        GameObject activePanel = null;
        var time = GameManager.NetworkConnection.CurrentThinkTime;

        // The checks run in this order: finished (time >= EndTime), then scheduled (time <
        // StartTime), and everything else counts as active.
        if (time >= data.EndTime)
        {
            Utils.SetElapsedTime(GameManager.NetworkConnection, t.ForceFindRec("TimeFinished").ForceFindRec("Text").gameObject, data.EndTime);
            Utils.SetVisible(gameObject, "ActivePanel", false);
            Utils.SetVisible(gameObject, "ScheduledPanel", false);
            activePanel = Utils.SetVisible(gameObject, "ExpiredPanel", true);

            // A finished event shows its elapsed time only once it is finalized. Until then, the
            // reward-processing indicator is shown instead.
            if (data.IsFinilized)
            {
                Utils.SetVisible(gameObject, "TimeFinished", true);
                Utils.SetVisible(gameObject, "RewardProcessing", false);
            }
            else
            {
                Utils.SetVisible(gameObject, "TimeFinished", false);
                Utils.SetVisible(gameObject, "RewardProcessing", true);
            }
        }
        else if (time < data.StartTime)
        {
            Utils.SetText(t.ForceFindRec("TimeToStart").gameObject, "Text", Utils.FormatTime(data.StartTime - time));
            Utils.SetText(t.ForceFindRec("TimeLength").gameObject, "Text", Utils.FormatTime(data.EndTime - data.StartTime));
            Utils.SetVisible(gameObject, "ActivePanel", false);
            activePanel = Utils.SetVisible(gameObject, "ScheduledPanel", true);
            Utils.SetVisible(gameObject, "ExpiredPanel", false);
        }
        else
        {
            Utils.SetText(t.ForceFindRec("TimeToEnd").gameObject, "Text", Utils.FormatTime(data.EndTime - time));

            activePanel = Utils.SetVisible(gameObject, "ActivePanel", true);
            Utils.SetVisible(gameObject, "ScheduledPanel", false);
            Utils.SetVisible(gameObject, "ExpiredPanel", false);
            Utils.SetProgress(activePanel, "Progress", (float)(time - data.StartTime).Seconds / (float)(data.EndTime - data.StartTime).Seconds);
        }

        // SetVisible returns the panel it made visible, and the icon and texts are written into
        // that panel. The text callbacks capture the local activePanel, not the field.
        if (_activePanel != activePanel)
        {
            _activePanel = activePanel;
            Utils.SetSprite(activePanel, "GameEventIcon", $"game_event_{_eventData.ImageName}", false);

            GameUtils.AutoCompleteText(GameManager.NetworkConnection, $"game_events/{data.TextName}/name", data.TextVariables, text => Utils.SetText(activePanel, "EventNameText", text));
            GameUtils.AutoCompleteText(GameManager.NetworkConnection, $"game_events/{data.TextName}/short_desc", data.TextVariables, text => Utils.SetText(activePanel, "EventShortDescText", text));
        }
    }

    private void FillRewardsOverview(bool clickable)
    {
        var playerScore = GameManager.NetworkConnection.GameEventsLogic.GetScoreData(_eventData.Id);
        var playerGroup = _eventData.Groups.Find(x => x.Group == playerScore.Group);

        var allRewards = new ItemStorage();

        //merging rewards
        for (int i = 0; i < playerGroup.RewardsByPlace.Count; ++i)
        {
            allRewards.Add(playerGroup.RewardsByPlace[i]);
            // Because of the break, only the first place reward is merged in, and an empty list
            // adds nothing.
            break;
        }
        for (int i = 0; i < playerGroup.RewardsByScore.Count; ++i)
        {
            allRewards.Add(playerGroup.RewardsByScore[i].Value);
            // Likewise, only the first score tier's reward is merged in.
            break;
        }

        foreach (var pair in allRewards.Items)
        {
            var obj = Utils.Instantiate(gameObject, "GiftItemPrefab");
            Utils.SetItemStorage(obj, null, new ItemStorage(pair.Key, pair.Value), null, false, clickable ? ParentWnd : null);
        }
    }

    private void Start()
    {
    }

    /// <summary>
    /// Update redraws the texts every frame with the stored event data.
    /// </summary>
    private void Update()
    {
        UpdateTexts(_eventData);
    }
}

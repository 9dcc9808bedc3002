/*
 * Fills a modal info window for one game event with its localized title, description and task, the
 * player's score, a three-slot reward ladder, a merged gift list and a top-three leaderboard
 * preview fetched from the server. Init stores the event data, which the fill helpers and both
 * button callbacks read later. The rewards and leaderboard buttons each open a child modal window
 * and link it to this one through RegisterLink. The header reuses GameEventListWindowElement in
 * its non-clickable mode.
 */
using System;
using System.Collections.Generic;
using Heroes.Common;
using Heroes.Common.Game;
using Heroes.Common.Operations;
using Heroes.Common.Tools;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class GameEventInfoWindow : Window
{
    private MyScrollRect _scrollRect;
    private GameEventData _eventData;

    public void Init(GameEventData data)
    {
        _eventData = data;

        // Score data is looked up by event id in the shared GameEventsLogic, and each fill helper
        // repeats the same lookup.
        var playerScore = GameManager.NetworkConnection.GameEventsLogic.GetScoreData(_eventData.Id);
        Utils.SetText(gameObject, "MyScoreText", playerScore.Score.ToString());

        // The text keys follow the pattern "game_events/<TextName>/name", "/desc" and "/task", and
        // each result is written through a callback rather than returned.
        GameUtils.AutoCompleteText(GameManager.NetworkConnection, $"game_events/{_eventData.TextName}/name", _eventData.TextVariables, text => Utils.SetText(gameObject, "Title", text));
        GameUtils.AutoCompleteText(GameManager.NetworkConnection, $"game_events/{_eventData.TextName}/desc", _eventData.TextVariables, text => Utils.SetText(gameObject, "EventDescText", text));
        GameUtils.AutoCompleteText(GameManager.NetworkConnection, $"game_events/{_eventData.TextName}/task", _eventData.TextVariables, text => Utils.SetText(gameObject, "EventTaskText", text));

        Utils.SetSprite(gameObject, "GameEventIcon", $"game_event_{_eventData.ImageName}", false);

        FillRewardsOverview();
        FillLeaderboardOverview();

        Utils.ApplyClickAction(gameObject, "RewardsButton", delegate()
        {
            GameManager.WindowManager.Create<GameEventRewardsWindow>("Windows/GameEventRewardsWindow", wnd =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init(_eventData);
                RegisterLink(wnd);
            });
        });

        Utils.ApplyClickAction(gameObject, "LeaderboardButton", delegate()
        {
            GameManager.WindowManager.Create<GameEventLeaderboardWindow>("Windows/GameEventLeaderboardWindow", wnd =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init(_eventData);
                RegisterLink(wnd);
            });
        });

        // The header element is built with clickable set to false, so clicking the header does not
        // open another info window on top of this one.
        transform.ForceFindRec("HeaderPanel").gameObject.RequireComponent<GameEventListWindowElement>().Init(this, _eventData, false);
    }

    private void FillRewardsOverview()
    {
        var allRewards = new ItemStorage();

        var playerScore = GameManager.NetworkConnection.GameEventsLogic.GetScoreData(_eventData.Id);

        // Scanning from the end leaves myRewardIndex at the last tier whose threshold Key is at or
        // below the score, or at -1 when none is. Example: thresholds 100, 200, 300 and a score of
        // 250 give index 1.
        int myRewardIndex = -1;
        var playerGroup = _eventData.Groups.Find(x => x.Group == playerScore.Group);
        for (int i = playerGroup.RewardsByScore.Count - 1; i >= 0; --i)
        {
            if (playerGroup.RewardsByScore[i].Key <= playerScore.Score)
            {
                myRewardIndex = i;
                break;  
            }
        }

        // When no tier has been reached, the ladder starts from the first tier.
        int baseIndex = myRewardIndex;
        if (baseIndex == -1)
            baseIndex = 0;

        // Slot 1 shows the base tier and slot 2 the next tier, while slot 3 jumps to the final
        // tier. A slot is shown only while base+i is in range. Example: with 5 tiers and base 1,
        // the slots show tiers 1, 2 and 4; with base 3, slot 3 is hidden because 3+2 is not below
        // 5.
        for (int i = 0; i < 3; ++i)
        {
            var obj = transform.ForceFindRec("Reward" + (i + 1)).gameObject;

            if (baseIndex + i < playerGroup.RewardsByScore.Count)
            {
                Utils.SetVisible(obj, true);

                int index = baseIndex + i;
                if (i == 2)
                    index = playerGroup.RewardsByScore.Count - 1;

                Utils.SetItemStorage(obj, null, playerGroup.RewardsByScore[index].Value, null, false, this);
                // The first slot says "your reward" only when a tier was actually reached. Every
                // other visible slot shows its threshold score in place of %count%.
                if (i == 0 && myRewardIndex != -1)
                    Utils.SetText(obj, "ScoreToEarnText", GameEngine.Localization.GetTextForce("game_event_info_window/your_reward"));
                else   
                    Utils.SetText(obj, "ScoreToEarnText", GameEngine.Localization.GetTextForce("game_event_info_window/for_score").Replace("%count%", playerGroup.RewardsByScore[index].Key.ToString()));

            }
            else
            {
                Utils.SetVisible(obj, false);
            }
        }

        //merging rewards
        for (int i = 0; i < playerGroup.RewardsByPlace.Count; ++i)
            allRewards.Add(playerGroup.RewardsByPlace[i]);
        for (int i = 0; i < playerGroup.RewardsByScore.Count; ++i)
            allRewards.Add(playerGroup.RewardsByScore[i].Value);

        // One gift prefab is created for each key/value pair in the combined storage.
        foreach (var pair in allRewards.Items)
        {
            var obj = Utils.Instantiate(gameObject, "GiftItemPrefab");
            Utils.SetItemStorage(obj, null, new ItemStorage(pair.Key, pair.Value), null, false, this);
        }

        // The group name arrives through a callback. When it is null or empty, the header falls
        // back to the text that has no group name.
        GameUtils.GetGameEventGroupName(_eventData, playerGroup, result =>
        {
            string resultStr;
            if (!string.IsNullOrEmpty(result))
                resultStr = GameEngine.Localization.GetTextForce("game_event_info_window/leaderboard_header_with_group")
                    .Replace("%group_name%", result);
            else
                resultStr = GameEngine.Localization.GetTextForce("game_event_info_window/leaderboard_header");

            Utils.SetText(gameObject, "LeaderboardHeaderText", resultStr);

        });
    }

    private void FillLeaderboardOverview()
    {
        var playerScore = GameManager.NetworkConnection.GameEventsLogic.GetScoreData(_eventData.Id);

        // Only the first three records of the player's group are requested for the preview.
        var op = new GetLeaderboardRequest
        {
            Id = GameEventsLogic.CreateLeaderboardId(_eventData.Id),
            Group = playerScore.Group,
            Offset = 0,
            Count = 3,
        };

        GameManager.NetworkConnection.Protocol.SendBsonOperation(op, delegate (OperationResponse response)
        {
            var resp = response.Extract<GetLeaderboardResponse>();

            // The records are copied into a new list, so appending the player does not touch
            // resp.Data.
            var entries = new List<LeaderboardRecord>(resp.Data);
            //check if we exist in the leaderboard
            var me = entries.Find(x => x.PlayerId == GameManager.NetworkConnection.PublicProfile.Id);
            if (me == null)
            {
                //if no we need to add ourselves and resort it
                entries.Add(new LeaderboardRecord { PlayerId = GameManager.NetworkConnection.PublicProfile.Id, Score = resp.MyScore });
            }

            // The sort is by score, highest first, and the stable sort keeps the server's order
            // among equal scores.
            StableSort.Sort(entries, (l, r) => l.Score.CompareTo(r.Score) * -1);

            var playerGroup = _eventData.Groups.Find(x => x.Group == playerScore.Group);

            for (int i = 0; i < entries.Count; ++i)
            {
                var obj = Utils.Instantiate(this.gameObject, "LeaderboardEntryPrefab");
                var entry = obj.AddComponent<LeaderboardEntry>();

                // Only the last row gets special placement, and only when it is the player. A zero
                // score passes -1, which is shown as the unknown place. Any other score passes
                // max(entries.Count-1, MyPlace). Example: the player is appended as the 4th entry
                // with MyPlace 9, so place 9 is passed and shown as "10".
                if (i == entries.Count - 1 && entries[i].PlayerId == GameManager.NetworkConnection.PublicProfile.Id)
                {
                    //we need to check our place
                    if (entries[i].Score == 0)
                        entry.Init(this, -1, entries[i], playerGroup.RewardsByPlace);
                    else
                        entry.Init(this, Mathf.Max(entries.Count - 1, resp.MyPlace), entries[i], playerGroup.RewardsByPlace);
                }
                else
                    entry.Init(this, i, entries[i], playerGroup.RewardsByPlace);
            }
            
        });
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    public override void Run()
    {
        base.Run();
    }

    public override void Stop()
    {
        base.Stop();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}

/*
 * Builds the rewards window for one event: a localized title, then one instantiated group block
 * for each event group, each with an optional header, place-reward rows and score-range rows. Init
 * does all the work in a single pass. The group name reaches its header through a callback from
 * GetGameEventGroupName, so that text may appear after the rest is built. Each reward row passes
 * this window to SetItemStorage.
 */
using System;
using Heroes.Common;
using Heroes.Common.Game;
using Heroes.Common.Operations;
using Heroes.Common.Tools;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// Lists reward tiers for every group, with the player's group moved first.
/// </summary>
public class GameEventRewardsWindow : Window
{
    public void Init(GameEventData data)
    {
        GameUtils.AutoCompleteText(GameManager.NetworkConnection, GameEngine.Localization.GetTextForce("game_event_reward_window/title").Replace("%name%", $"$game_events/{data.TextName}/name$"), data.TextVariables, text => Utils.SetText(gameObject, "Title", text));

        // The player's group drives both the sort and the "your group" header; if it matches no
        // entry in data.Groups, the groups keep their listed order and no header is marked.
        var playerScore = GameManager.NetworkConnection.GameEventsLogic.GetScoreData(data.Id);

        // Sorts the event's Groups list in place, so the reordering persists on the shared data.
        StableSort.Sort(data.Groups, delegate (GameEventGroup l, GameEventGroup r)
        {
            // The player's group scores -1 and every other group scores 0, so the player's group
            // sorts first. The stable sort keeps the others in their listed order. Example: groups
            // A, B, C with the player in C become C, A, B.
            int lv = 0, rv = 0;

            if (l.Group == playerScore.Group)
                lv = -1;
            if (r.Group == playerScore.Group)
                rv = -1;

            return lv.CompareTo(rv);
        });

        foreach (var group in data.Groups)
        {
            var groupObj = Utils.Instantiate(gameObject, "GroupPrefab");
            // Group headers only appear when there is more than one group.
            if (data.Groups.Count > 1)
            {
                var headerObj = Utils.SetVisible(groupObj, "HeaderPanel", true);
                GameUtils.GetGameEventGroupName(data, group, result =>
                {
                    // The callback captures the foreach variable, which C# scopes per iteration,
                    // so each callback labels its own group even if it runs later.
                    if (group.Group == playerScore.Group)
                        result = GameEngine.Localization.GetTextForce("game_event_reward_window/your_group_header").Replace("%header%", result);

                    Utils.SetText(groupObj, "GroupNameText", result);

                });
            }
            else
                Utils.SetVisible(groupObj, "HeaderPanel", false);

            if (group.RewardsByPlace.Count > 0)
            {
                Utils.SetVisible(groupObj, "RewardsByPlacePanel", true);
                Utils.InstantiateFromPrefab(groupObj, null, "PlacePrefab", group.RewardsByPlace.Count, (id, obj) =>
                {
                    // PlaceText is one-based while id indexes RewardsByPlace from zero: id 0 shows
                    // "1".
                    Utils.SetText(obj, "PlaceText", (id + 1).ToString());
                    Utils.SetItemStorage(obj, "Reward", group.RewardsByPlace[id], null, false, this);
                });

            }
            else
                Utils.SetVisible(groupObj, "RewardsByPlacePanel", false);

            if (group.RewardsByScore.Count > 0)
            {
                Utils.SetVisible(groupObj, "RewardsByScorePanel", true);
                Utils.InstantiateFromPrefab(groupObj, null, "ScorePrefab", group.RewardsByScore.Count, (id, obj) =>
                {
                    // A tier covers its threshold up to one below the next; example thresholds 100
                    // and 250 give "100-249", and the last tier is open-ended.
                    if (id + 1 < group.RewardsByScore.Count)
                    {
                        var text = GameEngine.Localization.GetTextForce("game_event_reward_window/score_range");
                        text = text.Replace("%cur%", group.RewardsByScore[id].Key.ToString());
                        text = text.Replace("%next%", (group.RewardsByScore[id + 1].Key - 1).ToString());
                        Utils.SetText(obj, "ScoreText", text);

                    }
                    else
                    {
                        // The last tier shows only its own threshold, through the score_range_end
                        // text.
                        var text = GameEngine.Localization.GetTextForce("game_event_reward_window/score_range_end");
                        text = text.Replace("%cur%", group.RewardsByScore[id].Key.ToString());
                        Utils.SetText(obj, "ScoreText", text);
                    }

                    Utils.SetItemStorage(obj, "Reward", group.RewardsByScore[id].Value, null, false, this);
                });

            }
            else
                Utils.SetVisible(groupObj, "RewardsByScorePanel", false);
        }
    }

    /// <summary>
    /// Both overrides only forward to Window's base behaviour.
    /// </summary>
    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    public override void Run()
    {
        base.Run();
    }
}

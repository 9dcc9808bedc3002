/*
 * Modal window for an event's full leaderboard within the player's group. Init sets the title and
 * hands the leaderboard id, the group and the group's place rewards to LeaderboardPanel, which
 * pages the records in from the server.
 */
using System;
using Heroes.Common;
using Heroes.Common.Operations;
using Heroes.Common.Tools;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class GameEventLeaderboardWindow : Window
{
    private MyScrollRect _scrollRect;
    private GameEventData _eventData;

    public void Init(GameEventData data)
    {
        _eventData = data;
        // A $-delimited key for the event name is put in place of %name% in the title template
        // before the whole string goes to AutoCompleteText.
        GameUtils.AutoCompleteText(GameManager.NetworkConnection, GameEngine.Localization.GetTextForce("game_event_leaderboard_window/title").Replace("%name%", $"$game_events/{data.TextName}/name$"), data.TextVariables, text => Utils.SetText(gameObject, "Title", text));

        var playerScore = GameManager.NetworkConnection.GameEventsLogic.GetScoreData(_eventData.Id);

        // Find returns the rewards of the group whose id matches the player's score group.
        gameObject.RequireComponent<LeaderboardPanel>().Init(this, GameEventsLogic.CreateLeaderboardId(_eventData.Id), 
            playerScore.Group, 
            data.Groups.Find(x => x.Group == playerScore.Group).RewardsByPlace);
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

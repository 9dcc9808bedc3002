/*
 * Fills one leaderboard row with the player's place, info and score. It highlights the row of the
 * local player, wires a button that opens that player's info window, and shows a place reward when
 * one applies.
 */
using System.Collections.Generic;
using Heroes.Common;
using Heroes.Common.Game;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class LeaderboardEntry : MonoBehaviour
{
    public void Init(Window parentWnd, int place, LeaderboardRecord entry, List<ItemStorage> rewards)
    {
        // The place is passed zero-based and shown one-based, so place 0 shows "1". A negative
        // place or a zero score shows the unknown-place text instead.
        if (place >= 0 && entry.Score > 0)
            Utils.SetText(gameObject, "Place", (place + 1).ToString());
        else
            Utils.SetText(gameObject, "Place", GameEngine.Localization.GetTextForce("unknown_place"));

        GameUtils.SetPlayerInfo(GameManager.NetworkConnection, gameObject, entry.PlayerId);

        Utils.SetText(gameObject, "Score", entry.Score.ToString());

        if (entry.PlayerId == GameManager.NetworkConnection.PublicProfile.Id)
        {
            // SetVisible returns the "Green" object, and its siblings are then hidden.
            Utils.HideSiblings(Utils.SetVisible(gameObject, "Green", true));
        }

        Utils.ApplyClickAction(gameObject, "MoreButton", delegate ()
        {
            PlayerInfoWindow.Show(parentWnd, entry.PlayerId);
        });

        // Rewards are indexed by the zero-based place. A reward shows only when that index is
        // inside the list and the score is positive.
        if (rewards != null && place >= 0 && place < rewards.Count && entry.Score > 0)
        {
            Utils.SetVisible(gameObject, "Reward", true);
            Utils.SetItemStorage(gameObject, "Reward", rewards[place], null, false, null);
        }
        else
            Utils.SetVisible(gameObject, "Reward", false);
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}

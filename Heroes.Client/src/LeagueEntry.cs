/*
 * Fills one player row of a league or top-players list from a ratings LeagueEntry. It sets profile
 * info, localized level and win counts, the score and a green highlight for the local player, and
 * wires a MoreButton that opens that player's info window.
 */
using System;
using UnityEngine;
using Heroes.Common;
using Heroes.Common.Operations;

public class LeagueEntry : MonoBehaviour
{
	void Start () {
	}

	void Update () {
	}

    public void Init(Window parentWnd, Heroes.Common.Ratings.LeagueEntry entry)
    {
        GameUtils.SetPlayerInfo(GameManager.NetworkConnection, gameObject, entry.PlayerId, null);
        // Each localized template has %value% replaced by the number, so a townhall level of 7 is
        // put where the placeholder stood.
        Utils.SetText(gameObject, "TownhallLevel", GameEngine.Localization.GetTextForce("rating_townhall_level").Replace("%value%", entry.TownhallLevel.ToString()));
        Utils.SetText(gameObject, "HeroLevel", GameEngine.Localization.GetTextForce("rating_hero_level").Replace("%value%", entry.HeroLevel.ToString()));
        // Score is shown as the raw number, without a localized template.
        Utils.SetText(gameObject, "Score", entry.Score.ToString());
        Utils.SetText(gameObject, "AttacksWon", GameEngine.Localization.GetTextForce("rating_attacks_won").Replace("%value%", entry.RaidWonCount.ToString()));
        Utils.SetText(gameObject, "DefencesWon", GameEngine.Localization.GetTextForce("rating_defences_won").Replace("%value%", entry.DefenceWonCount.ToString()));
        
        // Green is shown only on the row whose PlayerId matches the local public profile, and
        // HideSiblings hides the objects beside it.
        if (entry.PlayerId == GameManager.NetworkConnection.PublicProfile.Id)
        {
            Utils.HideSiblings(Utils.SetVisible(gameObject, "Green", true));
        }

        Utils.ApplyClickAction(gameObject, "MoreButton", () => 
        {
            PlayerInfoWindow.Show(parentWnd, entry.PlayerId);
        });
    }
}

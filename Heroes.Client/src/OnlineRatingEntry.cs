/*
 * Fills one online rating row from an Operations OnlineRatingEntry: player profile info, a
 * localized hero-level line with %value% replaced, and the raw score.
 */
using System;
using UnityEngine;
using Heroes.Common;

public class OnlineRatingEntry : MonoBehaviour
{
	void Start () {
	}

	void Update () {
	}

    public void Init(Heroes.Common.Operations.OnlineRatingEntry entry)
    {
        GameUtils.SetPlayerInfo(GameManager.NetworkConnection, this.gameObject, entry.PlayerId, null);
        Utils.SetText(this.gameObject, "HeroLevel", GameEngine.Localization.GetTextForce("rating_hero_level").Replace("%value%", entry.HeroLevel.ToString()));
        Utils.SetText(this.gameObject, "Score", entry.Score.ToString());
    }
}

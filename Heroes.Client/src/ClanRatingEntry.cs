/*
 * Fills a clan rating row from a ClanInfo, highlights the player's own clan, and wires MoreButton
 * to the join-clan window.
 */
using UnityEngine;
using Heroes.Common;
using Heroes.Common.Operations;

public class ClanRatingEntry : MonoBehaviour
{
	void Start () {
	}

	void Update () {
	}

    public void Init(Window wnd, ClanInfo entry)
    {
        GameUtils.SetClanInfo(this.gameObject, entry);

        if (GameManager.NetworkConnection.ClanLogic.ClanData != null && entry.Id == GameManager.NetworkConnection.ClanLogic.ClanData.Id)
        {
            Utils.HideSiblings(Utils.SetVisible(this.gameObject, "Green", true));
        }

        Utils.ApplyClickAction(this.gameObject, "MoreButton", () => 
        {
            JoinClanWindow.Show(wnd, entry.Id, () => 
            {
                // When the join-clan window reports back, the rating window that owns this row is
                // stopped.
                wnd.Stop();
            });
        });
    }
}

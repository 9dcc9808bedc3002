/*
 * Shows another player's profile. Show first requests the player's info with statistics, then
 * creates a modal window, runs it, fills it through Init, and links it to the parent window when
 * one is given.
 */
using Heroes.Common.Game;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerInfoWindow : Window
{
	public PlayerInfoWindow()
	{
	}
	
	public void Init(long playerId, PlayerInfo playerInfo)
	{
		GameUtils.SetPlayerInfo(gameObject, GameManager.NetworkConnection, playerInfo);
		Utils.ApplyClickAction(gameObject, "PrivateMessageButton", 
		() =>
		{
			// The parent link is read before Stop, and the chat window then opens under that same
			// parent.
			Window pw = ParentLink;
			Stop();
			ChatWindow.Show(pw, playerId);
		});
		
		// The private message button is hidden when the shown player is the local player.
		Utils.SetVisible(gameObject, "PrivateMessageButton", GameManager.NetworkConnection.PublicProfile.Id != playerId);
		
	}

    protected override void OnInitialize()
	{
        base.OnInitialize();
	}

	public static void Show(Window parentWnd, long playerId)
	{
        GameManager.NetworkConnection.RequestPlayerName(playerId, GetPlayerNameRequest.PlayerInfoLevel.WithStatistics, info =>
        {
			GameManager.WindowManager.Create<PlayerInfoWindow>("Windows/PlayerInfoWindow", wnd =>
			{
				wnd.IsDeleteOnStop = true;
				wnd.IsModal = true;
				wnd.Run();
				wnd.Init(playerId, info);
				if (parentWnd)
					parentWnd.RegisterLink(wnd);
			});
        }, false);
	}
}

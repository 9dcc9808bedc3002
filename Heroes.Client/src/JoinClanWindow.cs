/*
 * Shows one clan's details and lets a player who is not in a clan join it or ask to join. Show
 * locks the screen while the clan info is fetched, then opens the window, runs it and calls Init,
 * linking it to the parent when one is given. UpdateView chooses which of the join button, the
 * closed notice and the pending-request text is visible. It decides from the player's clan state,
 * the clan type and any pending request. The join click requires a clan castle, then joins an open
 * clan directly or sends a request message to a closed one.
 */
using System;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using static GameEngine;

public class JoinClanWindow : Window
{
	#region Public methods

	public JoinClanWindow()
	{
	}

	public static void Show(Window parentWnd, long clanId, Action onJoined)
	{
		GameManager.Instance.LockScreen();
		GameManager.NetworkConnection.ClanLogic.GetClanInfo(clanId, clanInfo =>
		{
			GameManager.Instance.UnlockScreen();
			GameManager.WindowManager.Create<JoinClanWindow>("Windows/JoinClanWindow", wnd =>
			{
				wnd.IsDeleteOnStop = true;
				wnd.IsModal = true;
				wnd.Run();
				wnd.Init(clanInfo, onJoined);
				if(parentWnd != null)
				{
					parentWnd.RegisterLink(wnd);
				}
			});
		});
	}

	public void Init(ClanInfo clanInfo, Action onSuccess)
	{
		_clanInfo = clanInfo;
		_onSuccess = onSuccess;
		GameUtils.SetClanInfo(gameObject, _clanInfo);
		UpdateView();
	}

	private void UpdateView()
	{
		bool bCanSendRequest = true;
		Time requestTime = Time.FromSeconds(0);
		ClanLogic clanLogic = GameManager.NetworkConnection.ClanLogic;

		if(clanLogic.Me.Data.JoinRequests != null)
		{
			// A pending request for this clan blocks a new one until its timeout passes. A request
			// started at 1000 s with a 3600 s timeout, checked at 2000 s, leaves 2600 s to wait. A
			// result of zero or less allows sending again.
			var request = clanLogic.Me.Data.JoinRequests.Find(req => req.ClanId == _clanInfo.Id);
			if(request != null)
			{
				bCanSendRequest = false;
				requestTime = request.RequestStartTime + Balance.CommonBalance.JoinRequestTimeout - clanLogic.NetworkConnection.CurrentThinkTime;

				if(requestTime.Seconds <= 0)
				{
					bCanSendRequest = true;
				}
			}
		}

		// A player already in a clan (Id not 0) sees none of the three controls.
		if(GameManager.NetworkConnection.ClanLogic.ClanData.Id != 0)
		{
			Utils.SetVisible(gameObject, "JoinButton", false);
			Utils.SetVisible(gameObject, "ClosedText", false);
			Utils.SetVisible(gameObject, "RequestAlreadySentText", false);
		}
		else if(_clanInfo.Settings.Type == ClanType.Closed)
		{
			if(bCanSendRequest)
			{
				Utils.SetVisible(gameObject, "JoinButton", true);
				Utils.SetVisible(gameObject, "ClosedText", false);
				Utils.SetVisible(gameObject, "RequestAlreadySentText", false);
			}
			else
			{
				Utils.SetVisible(gameObject, "JoinButton", false);
				Utils.SetVisible(gameObject, "ClosedText", false);
				Utils.SetVisible(gameObject, "RequestAlreadySentText", true);
				// The remaining time is computed only when UpdateView runs, so this text does not
				// count down on its own.
				Utils.SetText(gameObject, "RequestAlreadySentText", Localization.GetTextForce("join_clan_window/request_already_sent").Replace("%time%", Utils.FormatTime(requestTime)));
			}
		}
		else if(_clanInfo.Settings.Type == ClanType.Open)
		{
			Utils.SetVisible(gameObject, "JoinButton", true);
			Utils.SetVisible(gameObject, "ClosedText", false);
			Utils.SetVisible(gameObject, "RequestAlreadySentText", false);
		}
		else
		{
			// Any type other than Open or Closed shows the closed notice with no join button.
			Utils.SetVisible(gameObject, "JoinButton", false);
			Utils.SetVisible(gameObject, "ClosedText", true);
			Utils.SetVisible(gameObject, "RequestAlreadySentText", false);
		}
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();
		Utils.ApplyClickAction(gameObject, "JoinButton", () =>
		{
			// Check that the player has a clan castle.
			try
			{
				// Any exception from looking up the clan castle is taken to mean the castle is
				// missing, and the join stops with an error popup.
				var clanCastle = MapOperationHelper.GetMineObject(GameManager.NetworkConnection, GameManager.NetworkConnection.PrivateProfile.MapManager.ClanCastle.NetId);
			}
			catch(Exception)
			{
				GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, Localization.GetTextForce("popup_message_clan_castle_required"), 2);
				return;
			}

			if(_clanInfo.Settings.Type == ClanType.Open)
			{
				GameManager.NetworkConnection.ClanLogic.JoinClan(_clanInfo.Id, () =>
				{
					Stop();
					_onSuccess();
				});
			}
			else if(_clanInfo.Settings.Type == ClanType.Closed)
			{
				GameManager.WindowManager.Create<InputBox>("SystemWindows/InputBox", wnd =>
				{
					wnd.IsDeleteOnStop = true;
					wnd.IsModal = true;
					wnd.Run();
					wnd.Text = Localization.GetTextForce("join_clan_request_message");
					wnd.InputText = Localization.GetTextForce("join_clan_request_placeholder");
					wnd.OnOkEvent += text =>
					{
						// UpdateView is the callback, so the window switches to the
						// pending-request text once the request is sent. This path neither stops
						// the window nor calls _onSuccess.
						GameManager.NetworkConnection.ClanLogic.JoinClan(_clanInfo.Id, text, UpdateView);
					};
				});
			}
		});
	}

	public override void Run()
	{
		base.Run();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
	}

	#endregion

	#region Private methods
	#endregion

	#region Private members

	private ClanInfo _clanInfo;
	private Action _onSuccess;

	#endregion
}

/*
 * Fills one battle log row from a BattleLogEntry, as a coroutine paced by a DynamicListScroller
 * request. Init first works out which side the local player was on, then shows the result,
 * experience, resources and rating from that side. It also binds revenge, replay, share and
 * player-name actions. The owning window and the entry are kept in fields so that Revenge, Share
 * and the share popup can reach them after Init has finished. Revenge repeats the shield
 * confirmation that AttackWindow uses before FindEnemy.
 */
using System.Collections;
using Heroes.Common.Game;
using Heroes.Common.Operations;
using UnityEngine;

public class BattleLogElement : MonoBehaviour
{
	private Window _wnd;
	private BattleLogEntry _entry;

	public int Rating { get; set; }

	public ItemStorage Resources { get; set; }

	public IEnumerator Init(DynamicListScroller.Request request, Window wnd, BattleLogEntry entry)
	{
		_wnd = wnd;
		_entry = entry;
		// This is true when the local player attacked or the battle was training. In either case
		// the revenge button is hidden.
		bool attackPanelType = false;

		// The defaults assume the local player defended. They are swapped only when the attacker
		// id is the player's own id.
		BattleLogPlayer me = entry.Defender;
		BattleLogPlayer enemy = entry.Attacker;
		if (entry.Attacker.PlayerId == GameManager.NetworkConnection.PublicProfile.Id)
		{
			attackPanelType = true;
			me = entry.Attacker;
			enemy = entry.Defender;
		}
		if (entry.BattleType == BattleType.Training)
		{
			attackPanelType = true;
		}

		// The enemy army panel is set up before the row waits for its turn in the scroller.
		ArmyReservePanelScrollable enemyReservePanel = transform.FindRec("EnemyArmy").gameObject.AddComponent<ArmyReservePanelScrollable>();
		enemyReservePanel.IsEnemy = true;
		enemyReservePanel.Init(enemy.Army);

		// The row stays hidden while request.Wait holds the coroutine, and appears only once
		// filling resumes.
		gameObject.SetActive(false);
		yield return request.Wait();
		gameObject.SetActive(true);
		
		GameUtils.SetPlayerInfo(GameManager.NetworkConnection, gameObject, enemy.PlayerId);

		// A win means only that the winner id equals the local player's id. A battle the enemy won
		// shows result_lose and the red title.
		bool win = entry.WinningPlayerId == GameManager.NetworkConnection.PublicProfile.Id;
		Utils.SetTextId(gameObject, "ResultText", win ? "result_win" : "result_lose");


		
		GameObject titlePanel = transform.ForceFindRec("TitlePanel").gameObject;
		if(win)
		{
			// The chosen colour child is made visible and its siblings are hidden.
			Utils.HideSiblings(Utils.SetVisible(titlePanel, "Green", true));
		}
		else
		{
			Utils.HideSiblings(Utils.SetVisible(titlePanel, "Red", true));
		}

		Utils.SetElapsedTime(GameManager.NetworkConnection, transform.ForceFindRec("TimeElapsed").gameObject, entry.Time);
		Utils.SetText(transform.FindRec("ExpChange").gameObject, "Count", me.Exp.ToString());

		// Resources and rating are stored from the attacker's side. For a defender both are
		// negated, so a RatingAdded of 12 shows through WithSign as -12.
		Resources = entry.ResourcesStolen.Clone();
		Rating = entry.RatingAdded;
		if (me == entry.Defender)
		{
			Rating = -Rating;
			Resources.Multiply(-1);
		}
		Utils.SetItemStorage(gameObject, "ResourcesStolen", Resources);
		Utils.SetText(transform.FindRec("RatingChange").gameObject, "Count", Utils.WithSign(Rating));

		if (attackPanelType)
		{
			Utils.SetVisible(gameObject, "RevengeButton", false);
		}
		else
		{
			// Revenge stays offered only until the entry is marked IsRevenged.
			Utils.SetVisible(gameObject, "RevengeButton", !entry.IsRevenged);
			Utils.ApplyClickAction(gameObject, "RevengeButton", () =>
			{
				if(GameManager.NetworkConnection.CurrentThinkTime <
				   Heroes.Common.NetworkFramework.Time.FromSeconds(GameManager.NetworkConnection.PrivateProfile.ShieldDeactivationTime))
				{
					GameManager.WindowManager.Create<YesNoMessageBox>("SystemWindows/YesNoMessageBox", (YesNoMessageBox msgBox) =>
					{
						msgBox.IsModal = true;
						msgBox.IsDeleteOnStop = true;
						msgBox.Run();
						msgBox.Layer = WindowLayers.SystemMessages;
						msgBox.Text = GameEngine.Localization.GetTextForce("ask_shield_still_active");
						msgBox.OnCloseEvent += delegate(bool yes)
						{
							if(yes)
							{
								Revenge();
							}
						};
					});
				}
				else
				{
					Revenge();
				}
			});
		}

		if(entry.ReplayAvailable)
		{
			Utils.SetVisible(gameObject, "ReplayButton", true);
			Utils.SetVisible(gameObject, "ShareButton", true);
			Utils.SetVisible(gameObject, "ReplayNotAvailableText", false);
		}
		else
		{
			Utils.SetVisible(gameObject, "ReplayButton", false);
			Utils.SetVisible(gameObject, "ShareButton", false);
			Utils.SetVisible(gameObject, "ReplayNotAvailableText", true);
		}
		// The replay data is fetched by entry id on each click. The response's LogData is then
		// passed with the entry to StartBattleReplay.
		Utils.ApplyClickAction(gameObject, "ReplayButton", () =>
		{
			BattleLogDataRequest request2 = new BattleLogDataRequest()
			{
				BattleId = entry.Id
			};
			GameManager.NetworkConnection.Protocol.SendBsonOperation(request2, delegate(OperationResponse response)
			{
				BattleLogDataResponse dataResponse = response.Extract<BattleLogDataResponse>();
				GameManager.NetworkConnection.StartBattleReplay(entry, dataResponse.LogData);
			});
		});

		Utils.ApplyClickAction(gameObject, "ShareButton", () =>
		{
			PopupWindow.Show(transform.ForceFindRec("ShareButton"), settingsPopupWnd =>
			{
				// The popup is registered as a child of the owning window.
				_wnd.RegisterChild(settingsPopupWnd);

				settingsPopupWnd.AddButton(GameEngine.Localization.GetTextForce("battle_log_window/share_global_chat"), () =>
				{
					Share("Global");
				});

				GameObject button = settingsPopupWnd.AddButton(GameEngine.Localization.GetTextForce("battle_log_window/share_clan_chat"), () =>
				{
					Share(Heroes.Common.Balance.Balance.CommonBalance.GetClanChatRoomId(GameManager.NetworkConnection.ClanLogic.ClanData.Id));
				});

				// A clan id of 0 means no clan, so the clan chat button is not interactable.
				Utils.SetInteractable(button, GameManager.NetworkConnection.ClanLogic.ClanData.Id != 0);

			});
		});

		// A player id of 0 makes the name not interactable.
		Utils.SetInteractable(gameObject, "PlayerName", enemy.PlayerId != 0);
		Utils.ApplyClickAction(gameObject, "PlayerName", () =>
		                       {
			PlayerInfoWindow.Show(_wnd, enemy.PlayerId);
		});
	}

	private void Revenge()
	{
		// The entry id passed here marks the search as a revenge for this battle. On completion
		// the entry is flagged and the button hidden, so it can't be used twice from this row.
		GameManager.GameModeSwitcher.FindEnemy(_entry.Id, () =>
		{
			_entry.IsRevenged = true;
			Utils.SetVisible(gameObject, "RevengeButton", !_entry.IsRevenged);
		});
	}

	private void Share(string chatRoomId)
	{
		// The enemy is whichever side is not the local player, recomputed from the stored entry.
		long enemyId = _entry.Attacker.PlayerId;
		if (enemyId == GameManager.NetworkConnection.PublicProfile.Id)
		{
			enemyId = _entry.Defender.PlayerId;
		}
		GameManager.NetworkConnection.RequestPlayerName(enemyId, GetPlayerNameRequest.PlayerInfoLevel.Basic, (enemy) =>
		{
			GameManager.WindowManager.Create<InputBox>("SystemWindows/InputBox", (wnd) =>
			{
				wnd.IsDeleteOnStop = true;
				wnd.IsModal = true;
				wnd.Run();

				// If the enemy won, the lose placeholder is used; otherwise the win one is used.
				// %name% is then replaced with the enemy's name.
				string defaultTextFormat = GameEngine.Localization.GetTextForce(_entry.WinningPlayerId == enemyId ?
				                                                                "battle_log_window/share_request_placeholder_lose" :
				                                                                "battle_log_window/share_request_placeholder_win");

				string defaultText = defaultTextFormat.Replace("%name%", enemy.Name);

				wnd.Text = GameEngine.Localization.GetTextForce("battle_log_window/share_request_message");
				wnd.InputText = defaultText;

				wnd.OnOkEvent += (text) =>
				{
					// The shared text is read from wnd.InputText, so any edit the player made to
					// the default text is sent.
					ShareBattleReplayRequest rq = new ShareBattleReplayRequest()
					{
						ChatRoomId = chatRoomId,
						ReplayId = _entry.Id,
						Text = wnd.InputText
					};

					GameManager.NetworkConnection.Protocol.SendBsonOperation(rq, (OperationResponse response) =>
                   	{
                  	 	// The response is extracted before the success popup is shown.
                  	 	response.Extract();
						GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification,
							GameEngine.Localization.GetTextForce("popup_message_share_battle_replay_success"), 2);
                   	});
				};
			});
		});
	}

	private string GetText(string textId)
	{
		return GameEngine.Localization.GetText(textId);
	}
	
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	}
}

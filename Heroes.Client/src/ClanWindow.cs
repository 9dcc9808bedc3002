/*
 * Shows the local player's clan: a header with name, slogan, member count and type, one row per
 * member, and a total rating. Init builds the rows in role order. It then subscribes to the clan
 * logic's member-changed, removed and clan-changed events, so later changes update rows in place,
 * add new rows or remove them. The three handlers share _panels, which keeps one row per UserId.
 * OnInitialize wires a settings popup for editing the clan, viewing its info and leaving it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using static GameEngine;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Operations;

public class ClanWindow : Window
{
	#region Public methods

	public ClanWindow()
	{
	}

	public void Init()
	{
		var clanLogic = GameManager.NetworkConnection.ClanLogic;
		var users = clanLogic.ClanData.Users;
		// Sorts the clan's own user list in place, highest Role first, by negating the ascending
		// comparison: roles 0, 2, 1 come out as 2, 1, 0.
		users.Sort((left, right) =>
		{
			var rv = left.Data.Role.CompareTo(right.Data.Role);
			return rv * -1;
		});
		// Rows are created through the change handler before it is subscribed, so existing members
		// get at most one row per UserId, in sorted order.
		foreach(var clanMember in users)
		{
			clanLogic_OnClanMemberChanged(clanMember);
		}
		clanLogic.OnClanMemberChanged += clanLogic_OnClanMemberChanged;
		clanLogic.OnRemovedFromClan += clanLogic_OnRemovedFromClan;
		clanLogic.OnClanChanged += clanLogic_OnClanChanged;
		// Fills the header from the current data right away instead of waiting for the first
		// OnClanChanged.
		clanLogic_OnClanChanged(clanLogic.ClanData);
		UpdateTotalScore();
	}
	#endregion

	#region Private methods

	private void clanLogic_OnClanChanged(ClanDataEvent clan)
	{
		Utils.SetText(gameObject, "ClanName", clan.Settings.Name);
		Utils.SetText(gameObject, "ClanSlogan", clan.Settings.Slogan);
		// Shows the current member count over the balance maximum, e.g. "12/50".
		Utils.SetText(gameObject, "UsersCount", string.Format("{0}/{1}", clan.Users.Count, Balance.CommonBalance.MaxClanSize));
		Utils.SetText(gameObject, "ClanTypeText", Localization.GetTextForce("clan_type_" + clan.Settings.Type));
	}

	private void clanLogic_OnRemovedFromClan(ClanMember arg)
	{
		// A UserId of 0 is handled as the local player leaving the clan: the window stops and a
		// kicked message is shown instead of a row being removed.
		if(arg.UserId == 0)
		{
			Stop();
			GameManager.Instance.ShowError(Localization.GetTextForce("kicked_from_clan"));
			return;
		}

		foreach(var elem in _panels)
		{
			if(elem.ClanMember.UserId == arg.UserId)
			{
				// The break right after Remove ends the foreach, so the List enumerator is never
				// advanced after the list changes.
				_panels.Remove(elem);
				Utils.Destroy(elem.gameObject);
				break;
			}
		}
	}

	private void clanLogic_OnClanMemberChanged(ClanMember arg)
	{
		// Works as an upsert keyed by UserId: an existing row gets the new data through its
		// ClanMember setter, otherwise a new row is made.
		var bExists = false;
		foreach(var panel in _panels)
		{
			if(panel.ClanMember.UserId == arg.UserId)
			{
				panel.ClanMember = arg;
				bExists = true;
				break;
			}
		}
		if(!bExists)
			CreatePanel(arg);
	}

	private ClanWindowElement CreatePanel(ClanMember clanMember)
	{
		// Clones the "Prefab" child for the row and names the copy after the member's UserId.
		var go = Utils.Instantiate(gameObject, "Prefab");
		go.name = clanMember.UserId.ToString();
		var panel = go.AddComponent<ClanWindowElement>();
		panel.Init(this, clanMember);
		_panels.Add(panel);
		return panel;
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();

		_scrollRect = Utils.FindComponent<MyScrollRect>(gameObject, "ScrollRect");

		var clanSettingsButton = transform.ForceFindRec("ClanSettingsButton").gameObject;
		// The popup and its buttons are built each time it opens, so CanChangeClanSettings is
		// checked against the current rights.
		Utils.ApplyClickAction(clanSettingsButton, () => { PopupWindow.Show(clanSettingsButton.transform, settingsPopupWnd => 
		{
			RegisterChild(settingsPopupWnd);

			var editButton = settingsPopupWnd.AddButton(Localization.GetTextForce("clan_window/edit_button"), () =>
			{
				GameManager.WindowManager.Create<CreateClanWindow>("Windows/CreateClanWindow", wnd =>
				{
					wnd.IsDeleteOnStop = true;
					wnd.IsModal = true;
					wnd.Run();
					wnd.Init(CreateClanWindow.WndType.Edit, () =>
					{
					});
					RegisterLink(wnd);
				});
				settingsPopupWnd.Stop();
			});
			Utils.SetInteractable(editButton, GameManager.NetworkConnection.ClanLogic.CanChangeClanSettings());

			settingsPopupWnd.AddButton(Localization.GetTextForce("clan_window/info_button"), () =>
			{
				JoinClanWindow.Show(this, GameManager.NetworkConnection.ClanLogic.ClanData.Id, () =>
				{
				});
				settingsPopupWnd.Stop();
			});
			settingsPopupWnd.AddButton(Localization.GetTextForce("clan_window/leave_button"), () =>
			{
				settingsPopupWnd.Stop();
				GameManager.WindowManager.Create<YesNoMessageBox>("SystemWindows/YesNoMessageBox", msgBox =>
				{
					msgBox.IsDeleteOnStop = true;
					msgBox.IsModal = true;
					msgBox.Run();
					msgBox.Text = Localization.GetTextForce("ask_leave_clan");
					msgBox.OnCloseEvent += (bool yes) =>
					{
						if(yes)
						{
							// The window stops only after LeaveClan reports back through its
							// callback.
							GameManager.NetworkConnection.ClanLogic.LeaveClan(() =>
							{
								Stop();
							});
						}
					};
				});
			});
		});
		});
	}

	private void UpdateTotalScore()
	{
		var scoreSum = 0;
		var clanLogic = GameManager.NetworkConnection.ClanLogic;
		// Counts down one per member reply, and the total is written only when the last reply
		// arrives. Members flagged ExcludeFromRaidSearch count toward the countdown but not the
		// sum: scores 100, 200 (excluded) and 50 give 150. With no members no request is sent and
		// the text stays unchanged.
		var countdownLatch = clanLogic.ClanData.Users.Count;

		foreach(var clanMember in clanLogic.ClanData.Users)
		{
			GameManager.NetworkConnection.RequestPlayerName(clanMember.UserId, GetPlayerNameRequest.PlayerInfoLevel.Basic, info =>
			{
				if(!info.ExcludeFromRaidSearch)
					scoreSum += info.Score;
				countdownLatch--;
				// IsAlive keeps the text write from touching a window destroyed before the last
				// reply.
				if(countdownLatch == 0 && Utils.IsAlive(this))
				{
					Utils.SetText(transform.ForceFindRec("TotalRating").gameObject, "Count", scoreSum.ToString());
				}
			}, force: false);
		}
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

	#region Private members

	private MyScrollRect _scrollRect;
	/// <summary>
	/// One row per member, matched by UserId in the add, update and remove handlers.
	/// </summary>
	private List<ClanWindowElement> _panels = new List<ClanWindowElement>();

	#endregion
}

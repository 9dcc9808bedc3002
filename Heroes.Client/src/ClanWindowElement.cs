/*
 * Renders one member row of the clan window together with that member's actions. Setting
 * ClanMember refreshes the role and donation counts at once, and refreshes the strike marker when
 * player info arrives, so the clan window can push new data through the property. Init stores the
 * owning window and marks the local player's row. It also wires the rating tooltip and a More
 * popup that offers player info, promotion, demotion and kick. Each action is confirmed in a
 * yes/no box and gated by the clan logic's permission checks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using static GameEngine;

public class ClanWindowElement : MonoBehaviour
{
	public ClanMember ClanMember
	{
		get { return _clanMember; }
		set
		{
			_clanMember = value;
			// Player info arrives through a callback. The "Strike" marker is shown when the member
			// is excluded from raid search, the same flag the parent uses to leave their score out
			// of the total.
			GameUtils.SetPlayerInfo(GameManager.NetworkConnection, gameObject, _clanMember.UserId, info =>
			{
				Utils.SetVisible(gameObject, "Strike", info.ExcludeFromRaidSearch);
			});

			// The role text key is "clan_role_" followed by the role's string form.
			Utils.SetText(gameObject, "RoleText", Localization.GetTextForce("clan_role_" + _clanMember.Data.Role));
			Utils.SetText(gameObject, "TotalDonatedUnits", _clanMember.Data.TotalDonatedUnits.ToString());
			Utils.SetText(gameObject, "TotalReceivedUnits", _clanMember.Data.TotalReceivedUnits.ToString());

			var logic = GameManager.NetworkConnection.ClanLogic;
		}
	}

	public void Init(ClanWindow parentWnd, ClanMember clanMember)
	{
		_parentWnd = parentWnd;
		ClanMember = clanMember;

		// The local player's row shows its "Green" child and hides that child's siblings.
		if(clanMember.UserId == GameManager.NetworkConnection.PublicProfile.Id)
		{
			Utils.HideSiblings(Utils.SetVisible(gameObject, "Green", true));
		}

		var clanLogic = GameManager.NetworkConnection.ClanLogic;

		var strike = transform.ForceFindRec("Rating").ForceFindRec("Count").gameObject;
		Utils.ApplyClickAction(strike, () =>
		{
			// The tooltip appears only while the strike marker is active, that is, for members
			// excluded from raid search.
			if(strike.transform.ForceFindRec("Strike").gameObject.activeSelf)
				ToolTipWindow.Show(_parentWnd, strike.transform, Localization.GetTextForce("clan_window/rating_disabled"), "TB");
		});

		var moreButton = transform.ForceFindRec("MoreButton").gameObject;
		Utils.ApplyClickAction(moreButton, () =>
		{
			// The popup opens only after the player's name is fetched, because every confirmation
			// text puts that name in place of %name%.
			GameManager.NetworkConnection.RequestPlayerName(clanMember.UserId, GetPlayerNameRequest.PlayerInfoLevel.Basic, info =>
			{
				PopupWindow.Show(moreButton.transform, wnd =>
				{
					_parentWnd.RegisterChild(wnd);

					wnd.AddButton(Localization.GetTextForce("player_info_button"), () =>
					{
						wnd.Stop();
						PlayerInfoWindow.Show(_parentWnd, _clanMember.UserId);
					});

					var careerButton = wnd.AddButton(Localization.GetTextForce("clan_member_role_up"), () =>
					{
						wnd.Stop();
						GameManager.WindowManager.Create<YesNoMessageBox>("SystemWindows/YesNoMessageBox", msgBox =>
						{
							msgBox.IsDeleteOnStop = true;
							msgBox.IsModal = true;
							msgBox.Run();
							msgBox.Text = Localization.GetTextForce("ask_clan_member_role_up").Replace("%name%", info.Name);
							msgBox.OnCloseEvent += (bool yes) =>
							{
								if(yes)
								{
									// Reads _clanMember when the user confirms, so data pushed
									// through the setter after the popup opened is used. The
									// target role is one step above the current one.
									GameManager.NetworkConnection.ClanLogic.ChangeClanMemberRole(_clanMember.UserId, _clanMember.Data.Role + 1, () =>
									{
									});
								}
							};
						});
					});
					// The enabled state is checked once, when the popup is built, for the role one
					// step up. The demote button below checks Role - 1 the same way.
					Utils.SetInteractable(careerButton, clanLogic.CanChangeClanMemberRole(_clanMember, _clanMember.Data.Role + 1));

					var careerDownButton = wnd.AddButton(Localization.GetTextForce("clan_member_role_down"), () =>
					{
						wnd.Stop();
						GameManager.WindowManager.Create<YesNoMessageBox>("SystemWindows/YesNoMessageBox", msgBox =>
						{
							msgBox.IsDeleteOnStop = true;
							msgBox.IsModal = true;
							msgBox.Run();
							msgBox.Text = Localization.GetTextForce("ask_clan_member_role_down").Replace("%name%", info.Name);
							msgBox.OnCloseEvent += (bool yes) =>
							{
								if(yes)
								{
									GameManager.NetworkConnection.ClanLogic.ChangeClanMemberRole(_clanMember.UserId, _clanMember.Data.Role - 1, () =>
									{
									});
								}
							};
						});
					});
					Utils.SetInteractable(careerDownButton, clanLogic.CanChangeClanMemberRole(_clanMember, _clanMember.Data.Role - 1));

					var kickButton = wnd.AddButton(Localization.GetTextForce("clan_kick"), () =>
					{
						wnd.Stop();
						GameManager.WindowManager.Create<YesNoMessageBox>("SystemWindows/YesNoMessageBox", msgBox =>
						{
							msgBox.IsDeleteOnStop = true;
							msgBox.IsModal = true;
							msgBox.Run();
							msgBox.Text = Localization.GetTextForce("ask_kick_from_clan").Replace("%name%", info.Name);
							msgBox.OnCloseEvent += (bool yes) =>
							{
								if(yes)
								{
									GameManager.NetworkConnection.ClanLogic.KickClanMember(_clanMember.UserId, () =>
									{
									});
								}
							};
						});
					});
					Utils.SetInteractable(kickButton, clanLogic.CanKickClanMember(_clanMember));
				});
			}, force: false);
		});
	}

	void Start()
	{
	}

	void Update()
	{
	}

	#region Private methods
	#endregion

	#region Private members

	private ClanMember _clanMember;
	/// <summary>
	/// The owning clan window, used to register this row's popup and as the parent for tooltips and
	/// the player info window.
	/// </summary>
	private ClanWindow _parentWnd;

	#endregion
}

/*
 * Raid preview shown once an enemy base is found. Init reads the stored FindEnemyRaidResponse for
 * loot, rating and the opponent's name. It also starts a countdown from EnemyViewTime, and the
 * raid starts by itself when that countdown passes zero. For an unscouted base, army counts and
 * spell power appear as localized texts. Paying to scout fetches the data again, and
 * UpdateArmyOverview then redraws them as numbers. Next pays to search again, and Attack starts
 * the raid at once.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Game;
using Heroes.Common.Balance;
using Heroes.Common.Operations;
using Heroes.Common.NetworkFramework;
using Heroes.Common;
using UnityEngine;
using UnityEngine.UI;
using Time = Heroes.Common.NetworkFramework.Time;

/// <summary>
/// Turns an army count into its localized castle_units_amount_ text; for example, a count of 5
/// shows the castle_units_amount_5 text instead of the number.
/// </summary>
class OverviewTextTranslater : ICountToText {
	public string ToText (int count) {
		return GameEngine.Localization.GetTextForce("castle_units_amount_" + count);
	}
}

public class RaidWindow : Window {
	float _timeLeft;
	bool _timerActive;

	List<ItemAmountPanel> _items = new List<ItemAmountPanel>();

	public void Init() {
		// Counts down from the balance value, unlike the search windows, which count up from zero.
		_timeLeft = Heroes.Common.Balance.Balance.CommonBalance.EnemyViewTime;
		_timerActive = true;

		UpdateArmyOverview();

		FindEnemyRaidResponse response = GameManager.NetworkConnection.EnemyRaid;

		gameObject.SetItemStorage("GrabbableLoot", response.GrabbableLoot);
		gameObject.SetItemStorage("RewardLoot", response.RewardLoot);

		transform.ForceFindRec("WinScore").gameObject.SetText("Count", Utils.WithSign(response.RatingValueVariants.AttackerRatingIfWin));
		transform.ForceFindRec("LoseScore").gameObject.SetText("Count", Utils.WithSign(-response.RatingValueVariants.DefenderRatingIfWin));

		// When no raids have been counted yet, searching for another enemy is disabled.
		if(GameManager.NetworkConnection.PrivateProfile.Counters.RaidCount == 0) {
			gameObject.SetInteractable("Next", false);
		}

		// The title is filled in only once the name request answers.
		GameManager.NetworkConnection.RequestPlayerName(response.UserId, GetPlayerNameRequest.PlayerInfoLevel.Basic, (PlayerInfo info) => {
			string title = GameEngine.Localization.GetTextForce("raid_window/title").Replace("%name%", info.Name);

			gameObject.SetText("Title", title);
		});

		UpdateTexts();
	}
		
	/// <summary>
	/// Called before Next searches again, so an expiring timer cannot start a raid against the old
	/// enemy.
	/// </summary>
	public void StopTimer() {
		_timerActive = false;
	}

	protected override void OnUpdate () {
		base.OnUpdate ();

		if (_timerActive) {
			_timeLeft -= UnityEngine.Time.deltaTime;

			if (_timeLeft < 0) {
				_timerActive = false;

				// If a mode switch is already under way the raid is not started; the timer stays
				// off either way.
				if(!GameManager.GameModeSwitcher.IsSwitchingInProgress) {
					StartRaid();
				}
			}
		}

		UpdateTexts();
	}

	void UpdateArmyOverview() {
		FindEnemyRaidResponse response = GameManager.NetworkConnection.EnemyRaid;
		ArmyContainerBase army = response.ArmyOverview.Clone();
		GameObject reservePanel = transform.FindRec("ReservePanel").gameObject;
		ArmyReservePanelScrollable armyPanel = reservePanel.RequireComponent<ArmyReservePanelScrollable>();

		armyPanel.IsEnemy = true;
		// A null translater leaves army counts as numbers once the base is scouted.
		armyPanel.TextTranslater = response.IsScouted ? null : new OverviewTextTranslater();
		armyPanel.Init(army);

		transform.ForceFindRec("SpellPower").gameObject.SetText("Count",
			response.IsScouted ? response.SpellPower.ToString() :
			GameEngine.Localization.GetTextForce("castle_magic_power_" + response.SpellPower));
		
		gameObject.SetVisible("ScoutButton", !response.IsScouted);
		gameObject.SetVisible("ScoutedText", response.IsScouted);

		ScrollRect scroll = reservePanel.GetComponent<ScrollRect>();

		if(scroll != null) {
			// Resets the reserve list's scroll position after each redraw.
			scroll.normalizedPosition = Vector2.zero;
		}
	}

	void UpdateTexts() {
		transform.ForceFindRec("Countdown").gameObject.SetText("Count", Utils.FormatTime(Time.FromSeconds((int)_timeLeft)));
	}

	protected override void OnInitialize() {
		base.OnInitialize();

		// Removes the search panel from the shared layout, the opposite of what RaidSearchWindow
		// does.
		Utils.Destroy(transform.ForceFindRec("SearchPanel").gameObject);
		gameObject.SetVisible("RaidPanel", true);

		gameObject.ApplyItemSpendAction("Next", Balance.CommonBalance.GetEnemySearchPrice(GameManager.NetworkConnection.PrivateProfile), () => {
			StopTimer();
			GameManager.GameModeSwitcher.FindEnemy(0, () => {});
		});

		gameObject.ApplyClickActionRec("Close", () => {
			GameManager.GameModeSwitcher.ReturnToMyMap();
			Stop();
		});

		gameObject.ApplyClickAction("Attack", () => {
			StartRaid();
		});

		gameObject.ApplyClickAction("ScoutButton", () => {
			GameManager.WindowManager.Create<NotEnoughMoneyWindow>("Windows/NotEnoughMoneyWindow", (NotEnoughMoneyWindow wnd) => {
				wnd.IsDeleteOnStop = true;
				wnd.IsModal = true;
				wnd.Run();
				wnd.Title = GameEngine.Localization.GetTextForce("raid_window/scout_dialog_title");
				wnd.Message = GameEngine.Localization.GetTextForce("raid_window/scout_dialog_text");

				// The scout price is paid from the dialog, and once the scout request completes
				// the overview is redrawn from the scouted data.
				wnd.gameObject.ApplyItemSpendAction("Action", Balance.CommonBalance.EnemySearchScoutPrice, () => {
					wnd.Stop();

					GameManager.NetworkConnection.ScoutEnemyRaid(() => {
						UpdateArmyOverview();
					});
				});
			});
		});
	}

	void StartRaid() {
		GameManager.GameModeSwitcher.StartEnemyRaid();
		Stop();
	}
}

/*
 * Window shown while an enemy is searched for a raid. It reuses the raid layout with the raid
 * panel destroyed and counts elapsed seconds up from Init. Next is disabled, priced and given an
 * empty action, while Close returns to the player's own map.
 */
using Heroes.Common.Game;
using Heroes.Common.Balance;
using Heroes.Common.Operations;
using Heroes.Common.NetworkFramework;
using Heroes.Common;
using UnityEngine;
using UnityEngine.UI;
using Time = Heroes.Common.NetworkFramework.Time;

public class RaidSearchWindow : Window {
	float _timeLeft;
	bool _timerActive;

	public void Init() {
		_timeLeft = 0;
		_timerActive = true;

		string title = GameEngine.Localization.GetTextForce("raid_window/search_title");

		gameObject.SetText("Title", title);

		UpdateTexts();
	}

	protected override void OnUpdate () {
		base.OnUpdate ();

		if (_timerActive) {
			_timeLeft += UnityEngine.Time.deltaTime;
		}

		UpdateTexts();
	}

	void UpdateTexts() {
		gameObject.SetText("CountdownText", Utils.FormatTime(Time.FromSeconds((int)_timeLeft)));
	}

	protected override void OnInitialize() {
		base.OnInitialize();

		Utils.Destroy(transform.ForceFindRec("RaidPanel").gameObject);
		gameObject.SetVisible("SearchPanel", true);
		gameObject.SetInteractable("Next", false);
		// The enemy search price is bound to Next even though the button is disabled and its
		// action does nothing.
		gameObject.ApplyItemSpendAction("Next", Balance.CommonBalance.GetEnemySearchPrice(GameManager.NetworkConnection.PrivateProfile), () => {});

		gameObject.ApplyClickActionRec("Close", () => {
			GameManager.GameModeSwitcher.ReturnToMyMap();
		});
	}
}

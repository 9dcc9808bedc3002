/*
 * Matchmaking window for online battles. Init makes it the connection's battle state handler and
 * starts a search whose callback moves the window from Searching to Loading. EnemyFound stores the
 * match data, BattleApproved fills the opponent panel from it, and Error restarts the search.
 * While the window is open, OnUpdate shows the time elapsed since Init. The ready callback runs a
 * three-second countdown before handing control to the default handler, and OnDestroy restores
 * that default handler.
 */
using System;
using System.Collections;
using Heroes.Common.Game;
using Heroes.Common.Balance;
using Heroes.Common.Operations;
using Heroes.Common.NetworkFramework;
using Heroes.Common;
using UnityEngine;
using UnityEngine.UI;
using Time = Heroes.Common.NetworkFramework.Time;

public class OnlineBattleSearchWindow : Window, IBattleStateHandler {
	enum SearchState {
		None,
		Searching,
		Loading,
	}

	/// <summary>
	/// Stop reads this to decide whether the server search still needs cancelling.
	/// </summary>
	SearchState _state;
	OnlineBattleData _onlineBattleData;
	float _timeLeft;
	bool _timerActive;

	public void Init() {
		GameManager.NetworkConnection.BattleStateHandler = this;

		SetInSearchOnlineBattle();
		_timeLeft = 0;
		_timerActive = true;
		UpdateTexts();
	}

	/// <summary>
	/// Also called again on an Error event, which rebinds the cancel button and sends a new search
	/// request.
	/// </summary>
	void SetInSearchOnlineBattle() {
		_state = SearchState.Searching;
		gameObject.ApplyClickAction("CancelButton", () => {
			GoBack();
		});
		gameObject.SetVisible("SearchPanel", true);
		gameObject.SetVisible("EnemyFoundPanel", false);
		gameObject.SetTextId("SearchMessageText", "online_batttle_search_window/searching");
		GameManager.NetworkConnection.OnlineBattleLogic.SearchOnlineBattle((OnlineBattleStateEvent state) => {
			if (state.State == OnlineBattleStateEvent.enState.BattleApproved) {
				_state = SearchState.Loading;

				GameUtils.SetPlayerInfo(GameManager.NetworkConnection, transform.FindRec("Me").gameObject, GameManager.NetworkConnection.PublicProfile.Id);
				// Relies on the EnemyFound event having stored _onlineBattleData before approval
				// arrives.
				GameUtils.SetPlayerInfo(GameManager.NetworkConnection, transform.FindRec("Enemy").gameObject, _onlineBattleData.EnemyId);
				gameObject.SetItemStorage("Bet", _onlineBattleData.Bet.Amount);
				gameObject.SetText("Exp", "+" + _onlineBattleData.Bet.AdditionalExp + "%");
				gameObject.SetText("WinScore", Utils.WithSign(_onlineBattleData.RatingValueVariants.AttackerRatingIfWin));
				// The loss shown is the defender's rating gain if it wins, negated.
				gameObject.SetText("LoseScore", Utils.WithSign(-_onlineBattleData.RatingValueVariants.DefenderRatingIfWin));

				gameObject.SetVisible("SearchPanel", false);
				gameObject.SetVisible("EnemyFoundPanel", true);
				gameObject.SetTextId("BattleStartProgressText", "online_batttle_search_window/found");
			} else if (state.State == OnlineBattleStateEvent.enState.EnemyFound) {
				_onlineBattleData = state.Data;
			} else if (state.State == OnlineBattleStateEvent.enState.Error) {
				SetInSearchOnlineBattle();
			}
		});
	}

	void OnDestroy() {
		GameManager.NetworkConnection.BattleStateHandler = GameManager.DefaultBattleStateHandler;
	}

	protected override void OnUpdate () {
		base.OnUpdate ();

		// Counts up from zero, unlike the raid window's countdown.
		if (_timerActive) {
			_timeLeft += UnityEngine.Time.deltaTime;
		}

		UpdateTexts();
	}

	void UpdateTexts() {
		gameObject.SetText("CountdownText", Utils.FormatTime(Time.FromSeconds((int)_timeLeft)));
	}

	public override void Stop() {
		base.Stop();

		// Once an enemy is approved the state is Loading, so closing the window no longer cancels
		// the search.
		if (_state == SearchState.Searching) {
			GameManager.NetworkConnection.OnlineBattleLogic.StopSearchOnlineBattle();
		}
	}

	#region IBattleStateHandler implementation

	void IBattleStateHandler.OnPrepareToBattle ()
	{
		GameManager.DefaultBattleStateHandler.OnPrepareToBattle();
	}

	void IBattleStateHandler.OnReadyToStartBattle ()
	{
		// The coroutine is started on GameManager.Instance rather than on this window.
		GameManager.Instance.StartCoroutine(OnReadyToStartBattleCoroutine());
	}

	IEnumerator OnReadyToStartBattleCoroutine() {
		float time = 3;

		while(time > 0) {
			time -= UnityEngine.Time.deltaTime;

			string text = GameEngine.Localization.GetTextForce("online_batttle_search_window/countdown");
			// Shows the remaining time rounded up: with 2.4 seconds left it reads 3, and with 0.5
			// it reads 1.
			text = text.Replace("%count%", ((int)time + 1).ToString());
			gameObject.SetText("BattleStartProgressText", text);

			yield return new WaitForEndOfFrame();
		}

		GameManager.DefaultBattleStateHandler.OnReadyToStartBattle();
		GoBack();
	}

	void IBattleStateHandler.OnFailedToStartBattle ()
	{
		GameManager.DefaultBattleStateHandler.OnFailedToStartBattle();
		GoBack();
	}

	#endregion
}

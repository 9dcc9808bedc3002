/*
 * Shows a zone's PvE map and lets the player pick a point and attack it. UpdatePointsState styles
 * each point as Locked, Completed or Available and selects the point to offer. That point is found
 * by walking parent links from the final point to the first Available one. SelectPoint fills the
 * reward or completed panel and the progress counter in the title. After each battle the points
 * are refreshed, or the window closes once the final point is completed.
 */
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Game.Battle;
using Heroes.Common.Operations;
using Heroes.Common.NetworkFramework;
using System;

public class PveMapWindow : Window
{
	private Zone _zone;
	private PveMapState _pveMapState;
	/// <summary>
	/// The point Attack and OnBattleFinished act on; set only by SelectPoint.
	/// </summary>
	private PveMapPoint _selectedPoint;
	private ToggleGroup _toggleGroup;

	public PveMapWindow() {
	}

	public void InitAndRun(Zone zone, PveMapState pveMapState) {
		_zone = zone;
		_pveMapState = pveMapState;

		Utils.SetTextId(gameObject, "Description", "pve_map_" + _zone.BalanceData.MapId + "_desc");

		SceneLoadManager.SetDontCache(pveMapState.BalanceData.SceneName);

		// The map scene's MapRoot is created as a window, and only in its callback is this window
		// run and the map parented into MapPanel and populated, so points are set up after the
		// scene object exists.
		GameManager.WindowManager.Create<Window>(pveMapState.BalanceData.SceneName + "/MapRoot", wnd => {
			Run();

			wnd.IsDeleteOnStop = true;
			wnd.IsModal = true;
			wnd.IgnoreGoBack = true;
			wnd.Run();

			wnd.transform.SetParent(transform.FindRec("MapPanel"), false);
			RegisterChild(wnd);

			_toggleGroup = wnd.gameObject.AddComponent<ToggleGroup>();

			UpdatePointsState();
		});

		// During the initial tutorial, Back and Close are hidden and the intro story is shown;
		// otherwise the conquer-archers hint shows once, with its flag cleared first.
		if (GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial)) {
			Utils.SetVisible(gameObject, "Back", false);
			Utils.SetVisible(gameObject, "Close", false);

			GameUtils.ShowStoryTutorial("tutorial_intro", null);
		}
		else if (GameManager.TutorialManager.ShouldShowTutorial(TutorialId.ConquerArchers)) {
			GameManager.TutorialManager.SetShouldShowTutorial(TutorialId.ConquerArchers, false);
			GameManager.TutorialManager.SetQuestTutorialShowed("tutorial_conquer_archers");

			var tutorDesc = new TutorDesc();
			tutorDesc.Obj = null;
			tutorDesc.ClickType = TutorClickType.FinishOnAnyClick;
			tutorDesc.Message = GameEngine.Localization.GetTextForce("tutorial_conquer_archers_4");
			GameManager.TutorialManager.ShowTutorial(tutorDesc);
		}
	}

	/// <summary>
	/// While the initial tutorial is pending, going back calls Utils.Quit instead of the normal
	/// back navigation.
	/// </summary>
	public override void GoBack() {
		if (GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial)) {
			Utils.Quit();
			return;
		}
		base.GoBack();
	}

	private void UpdatePointsState() {
		var availablePoint = FindAvailablePoint();

		foreach (var point in _pveMapState.BalanceData.Data) {
			PveMapPoint pt = point;
			GameObject ptObj		= transform.ForceFindRec(point.GetEdid()).gameObject;
			GameObject ptPathObj	= transform.ForceFindRec(point.GetEdid() + "_path").gameObject;
			var ptState = _pveMapState.GetPointState(point.GetId());
			string ptStateString = string.Empty;
			switch (ptState) {
			case PointState.NotAvailable:
				ptStateString = "Locked";
				break;
			case PointState.Completed:
				ptStateString = "Completed";
				break;
			case PointState.Available:
				ptStateString = "Available";
				break;
			};

			// All three state variants are hidden, then the one for the current state is shown and
			// its Toggle is used.
			Utils.SetVisible(ptObj, "Locked", false);
			Utils.SetVisible(ptObj, "Completed", false);
			Utils.SetVisible(ptObj, "Available", false);
			var toggle = Utils.SetVisible(ptObj, ptStateString, true).GetComponent<Toggle>();
			
			toggle.group = _toggleGroup;
			toggle.isOn = false;
			// Only the toggle of the point chosen by FindAvailablePoint ends up on.
			toggle.isOn = point == availablePoint;

			// ptLocked is true for Available or Completed points; their paths draw at full alpha,
			// while NotAvailable paths draw at 0.2 with the locked style.
			var ptLocked = ptState != PointState.NotAvailable;
			GameUtils.SetLockedStyle(ptPathObj, !ptLocked);
			Utils.SetColor(ptPathObj, new Color(1.0f, 1.0f, 1.0f, ptLocked ? 1.0f : 0.2f));

			// Selection happens only when a toggle turns on, not when the group turns the previous
			// one off.
			Utils.ApplyClickAction(toggle.gameObject, isOn => {
				if (isOn) {
					SelectPoint(pt);
				}
			});
		}

		SelectPoint(availablePoint);
	}

	private void SelectPoint(PveMapPoint point) {
		_selectedPoint = point;

		var ptState = _pveMapState.GetPointState(point.GetId());
		if (ptState == PointState.Completed) {
			Utils.SetVisible(gameObject, "RewardPanel", false);
			Utils.SetVisible(gameObject, "CompletedPanel", true);
		}
		else {
			Utils.SetVisible(gameObject, "RewardPanel", true);
			Utils.SetVisible(gameObject, "CompletedPanel", false);

			MobAttackWindow.FillArmyOverview(transform.FindRec("ReservePanel").gameObject, new ArmySquad(point.Army));
			Utils.InstantiateFromPrefab(gameObject, "Reward", "RewardPrefab", point.Reward);
			Utils.SetText(gameObject, "Exp", point.Exp.ToString());
		}

		Utils.SetInteractable(gameObject, "Attack", ptState == PointState.Available);

		// Find point depth
		var pointIdx   = 0;
		var searchFrom = point;
		// Walks backwards: it finds a point whose NextPoints holds the current edid, steps to it
		// and repeats. For a chain A to B to C, selecting C finds B and then A, so the title reads
		// (3/N), where N is the total point count. A cycle through NextPoints would keep this loop
		// running.
		while (true) {
			bool idxFound = false;
			foreach (var nextPointIter in _pveMapState.BalanceData.Data) {
				var nextPoint = nextPointIter;
				if (nextPoint.NextPoints != null && nextPoint.NextPoints.Count > 0 && nextPoint.NextPoints.Contains(searchFrom.GetEdid())) {
					pointIdx++;
					searchFrom = nextPoint;
					idxFound = true;
					break;
				}
			}

			if (!idxFound) {
				break;
			}
		}

		Utils.SetText(gameObject, "Title", GameEngine.Localization.GetTextForce("pve_map_" + _zone.BalanceData.MapId + "_title") + string.Format(" ({0}/{1})", pointIdx + 1, _pveMapState.BalanceData.Data.Count));
	}

	/// <summary>
	/// The first point flagged IsFinal is the starting point; if it is completed it is returned
	/// directly, otherwise the parent search picks the point to offer.
	/// </summary>
	private PveMapPoint FindAvailablePoint() {
		PveMapPoint finalPoint = null;
		foreach (var point in _pveMapState.BalanceData.Data) {
			if (point.IsFinal) {
				finalPoint = point;
				break;
			}
		}

		if (_pveMapState.GetPointState(finalPoint.GetId()) == PointState.Completed) {
			return finalPoint;
		}

		// Search available point from parent
		PveMapPoint availablePoint = FindFirstAvailableParent(finalPoint);
		return availablePoint;
	}

	/// <summary>
	/// Depth-first search up the parent index: it returns pt if it is Available, otherwise the
	/// first Available point reachable through its parents in index order, or null.
	/// </summary>
	PveMapPoint FindFirstAvailableParent(PveMapPoint pt) {
		// Point must be available
		if (_pveMapState.GetPointState(pt.GetId()) == PointState.Available) {
			return pt;
		}

		// Search parent points
		foreach (var parent in _pveMapState.BalanceData.GetParentIndex(pt.GetId())) {
			var availablePoint = FindFirstAvailableParent(parent);
			if (availablePoint != null) {
				return availablePoint;
			}
		}

		return null;
	}

	protected override void OnInitialize() {
		base.OnInitialize();

		// The attack only starts after EnsureArmyNotEmpty calls back for the raid army.
		Utils.ApplyClickAction(gameObject, "Attack", () => {
			SquadWindow.EnsureArmyNotEmpty(GameManager.NetworkConnection.PrivateProfile.GetArmyComponent<RaidArmyComponent>(), () => {
				Attack();
			});
		});
	}

	private void Attack() {
		GameManager.NetworkConnection.StartPveMapBattle(
			_zone.NetObject.NetId,
			_selectedPoint.GetId(),
			OnBattleFinished
		);
	}

	private void OnBattleFinished(BattleResults results) {
		// Checks the map state, not the battle results: completing the final point stops the
		// window and plays the zone-complete story if that text id exists, and any other outcome
		// refreshes the points.
		if (_selectedPoint.IsFinal && _pveMapState.GetPointState(_selectedPoint.GetId()) == PointState.Completed) {
			Stop();

			var completeTutorialId = "tutorial_zone_complete_" + _zone.BalanceData.MapId;
			if (GameEngine.Localization.HasTextId(completeTutorialId)) {
				GameUtils.ShowStoryTutorial(completeTutorialId, null);
			}
		}
		else {
			UpdatePointsState();
		}
	}
}

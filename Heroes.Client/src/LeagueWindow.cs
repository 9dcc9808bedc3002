/*
 * Runs the league screen, whose three tabs share one DynamicListScroller and one content area: the
 * player's league table, top players and top clans. Each tab sets which panels are visible and
 * then re-initialises the scroller with its own enumerator. That enumerator builds rows on demand
 * by cloning hidden templates looked up in OnInitialize. Top players and top clans are fetched
 * from the server on first open and then cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Heroes.Common.Ratings;

public class LeagueWindow : Window
{
	/// <summary>
	/// Table passed to Init; when null, the welcome content is shown instead of the league panel.
	/// </summary>
	private LeagueTable			_leagueTable;
	/// <summary>
	/// Cached server results, filled on the first open of each tab and not refetched by this class
	/// afterwards.
	/// </summary>
	private GetTopPlayersResponse	_topPlayers;
	private GetTopClansResponse	_topClans;
	private GameObject				_leagueContent;
	private GameObject				_leagueWelcomeContent;
	private GameObject				_leaguePanel;
	/// <summary>
	/// Hidden templates; rows are clones placed under the template's own parent.
	/// </summary>
	private GameObject				_queueElementPrefab;
	private GameObject				_clanRatingEntryPrefab;

	private DynamicListScroller	_dynamicListScroller;

    public LeagueWindow()
    {
    }

	/// <summary>
	/// Refreshes the league name and TimeLeft every frame so the countdown stays current;
	/// _leaguePanel is only set once a non-null table has been shown.
	/// </summary>
	void Update () {
		if (_leaguePanel != null && _leagueContent != null) {
			SetLeagueName(_leaguePanel, _leagueTable);
		}
	}

	public void Init(LeagueTable table) {
		_leagueTable = table;
		_dynamicListScroller = gameObject.RequireComponent<DynamicListScroller>();

		ShowLeagueTable();
	}

	/// <summary>
	/// Scroller callback for the league tab: for Count rows starting at Offset, it builds one
	/// LeagueEntry row per table entry and hands each to request.Respond.
	/// </summary>
	IEnumerator OnLeagueTableRequestItems(DynamicListScroller.Request request) {
		if (_leagueTable == null) {
			// With no table there are no rows, so it answers null at once.
			request.Respond(null);
			yield break;
		}

		var contentObj = _dynamicListScroller.ScrollRect.transform.ForceFindRec("Content");
		for (int i = 0; i < request.Count; ++i) {
			// Past the end of the data it answers null and stops, so a request for rows 20 to 29
			// of a 25-entry table yields five rows and then null.
			if (i + request.Offset >= _leagueTable.Data.Count) {
				request.Respond(null);
				break;
			}

			var entry = _leagueTable.Data[i + request.Offset];
			// Places are one-based: Offset 10 and i 2 give place 13.
			var place = i + request.Offset + 1;

			// Each yield suspends the enumerator, splitting the build of one row across several
			// resumptions driven by the scroller.
			yield return request.Wait(false);
			
			var obj = CreateQueueElement();
			yield return request.Wait(false);
			obj.SetActive(true);
			var element = obj.AddComponent<LeagueEntry>();
			Utils.SetText(obj, "Place", place.ToString());
			element.Init(this, entry);

			request.Respond(obj);
			yield return request.Wait(false);
		}
	}

	private void ShowLeagueTable() {
		Utils.SetVisible(_leagueContent, false);
		Utils.SetVisible(_leagueWelcomeContent, false);

		if (_leagueTable != null) {
			Utils.SetVisible(_leagueContent, true);
			_leaguePanel = Utils.SetVisible(_leagueContent, "LeaguePanel", true);
			SetLeagueName(_leaguePanel, _leagueTable);
		}
		else {
			Utils.SetVisible(_leagueWelcomeContent, true);
		}

		_dynamicListScroller.Init(OnLeagueTableRequestItems, 10, false, true);
	}

	public static void SetLeagueName(GameObject root, LeagueTable table) {
		if (table != null) {
			GameUtils.SetLeagueInfo(root, table.League, false);
			Utils.SetText(root, "Division", table.Division);
			// Remaining time is the table's end minus the connection's current think time; once
			// that is not positive, a zero time is shown instead.
			Heroes.Common.NetworkFramework.Time remainTime = table.EndTime - GameManager.NetworkConnection.CurrentThinkTime;
			if (remainTime.Seconds > 0) {
				Utils.SetText(root, "TimeLeft", Utils.FormatTime(remainTime));
			} else {
				Utils.SetText(root, "TimeLeft", Utils.FormatTime(default(Heroes.Common.NetworkFramework.Time)));
			}
		}
		else {
			Utils.SetText(root, "League", string.Empty);
			Utils.SetText(root, "Division", string.Empty);
			Utils.SetText(root, "TimeLeft", string.Empty);
		}
	}

	/// <summary>
	/// Same row building as the league tab, over the cached top-players list; it reads _topPlayers
	/// without a null check, and ShowTopPlayers sets that field before installing this source.
	/// </summary>
	IEnumerator OnTopPlayersRequestItems(DynamicListScroller.Request request) {
		for (int i = 0; i < request.Count; ++i) {
			if (i + request.Offset >= _topPlayers.Data.Count) {
				request.Respond(null);
				break;
			}

			var entry = _topPlayers.Data[i + request.Offset];
			var place = i + request.Offset + 1;

			yield return request.Wait(false);
			
			var obj = CreateQueueElement();
			yield return request.Wait(false);
			obj.SetActive(true);
			var element = obj.AddComponent<LeagueEntry>();
			Utils.SetText(obj, "Place", place.ToString());
			element.Init(this, entry);

			request.Respond(obj);
			yield return request.Wait(false);
		}
	}

	private void ShowTopPlayers() {
		Action action = () => {
			Utils.SetVisible(_leagueContent, true);
			Utils.SetVisible(_leagueContent, "LeaguePanel", false);
			Utils.SetVisible(_leagueWelcomeContent, false);
			_dynamicListScroller.Init(OnTopPlayersRequestItems, 10, false, true);
		};

		// The first open fetches from the server and runs the action in the callback; later opens
		// reuse the cached result.
		if (_topPlayers == null) {
			GameManager.NetworkConnection.CommonLogic.RequestTopPlayers(result => {
				_topPlayers = result;
				action();
			});
		}
		else {
			action();
		}
	}

	/// <summary>
	/// Clan rows clone the separate clan template and use ClanRatingEntry; the paging is the same
	/// as in the other tabs.
	/// </summary>
	IEnumerator OnTopClansRequestItems(DynamicListScroller.Request request) {
		for (int i = 0; i < request.Count; ++i) {
			if (i + request.Offset >= _topClans.Data.Count) {
				request.Respond(null);
				break;
			}

			var entry = _topClans.Data[i + request.Offset];
			var place = i + request.Offset + 1;

			yield return request.Wait(false);
			
			var obj = UnityEngine.Object.Instantiate(_clanRatingEntryPrefab);
			obj.transform.SetParent(_clanRatingEntryPrefab.transform.parent, false);
			obj.transform.localPosition = Vector3.zero;
			yield return request.Wait(false);
			obj.SetActive(true);
			var element = obj.AddComponent<ClanRatingEntry>();
			Utils.SetText(obj, "Place", place.ToString());
			element.Init(this, entry);

			request.Respond(obj);
			yield return request.Wait(false);
		}
	}

	private void ShowTopClans() {
		Action action = () => {
			Utils.SetVisible(_leagueContent, true);
			Utils.SetVisible(_leagueContent, "LeaguePanel", false);
			Utils.SetVisible(_leagueWelcomeContent, false);
			_dynamicListScroller.Init(OnTopClansRequestItems, 10, false, true);
		};

		if (_topClans == null) {
			GameManager.NetworkConnection.CommonLogic.RequestTopClans(result => {
				_topClans = result;
				action();
			});
		}
		else {
			action();
		}
	}

	/// <summary>
	/// Clones the row template under the same parent and resets its local position; the clone stays
	/// inactive until the caller activates it.
	/// </summary>
	private GameObject CreateQueueElement() {
		var obj = UnityEngine.Object.Instantiate(_queueElementPrefab);
		obj.transform.SetParent(_queueElementPrefab.transform.parent, false);
		obj.transform.localPosition = Vector3.zero;
		return obj;
	}

    protected override void OnInitialize()
    {
        base.OnInitialize();

		_leagueContent = transform.FindRec("LeagueContent").gameObject;
		_leagueWelcomeContent = transform.FindRec("LeagueWelcomeContent").gameObject;
		_queueElementPrefab = _leagueContent.transform.FindRec("Prefab").gameObject;
		// Templates are hidden so only their activated clones show in the lists.
		_queueElementPrefab.SetActive(false);
		_clanRatingEntryPrefab = gameObject.transform.FindRec("ClanRatingEntryPrefab").gameObject;
		_clanRatingEntryPrefab.SetActive(false);

		Utils.ApplyClickAction(gameObject, "MyLeague", () => {
			ShowLeagueTable();
		});

		Utils.ApplyClickAction(gameObject, "TopPlayers", () => {
			ShowTopPlayers();
		});

		Utils.ApplyClickAction(gameObject, "TopClans", () => {
			ShowTopClans();
		});

		Utils.ApplyClickAction(gameObject, "LeagueInfoButton", () => {
			// The rewards window is modal and deleted on stop; it is run before Init fills it,
			// then linked to this window.
			GameManager.WindowManager.Create<LeagueRewardsWindow>("Windows/LeagueRewardsWindow", wnd => {
				wnd.IsDeleteOnStop = true;
				wnd.IsModal = true;
				wnd.Run();
				wnd.Init();
				RegisterLink(wnd);
			});
		});
    }

	public override void Run() {
		base.Run();
	}
}

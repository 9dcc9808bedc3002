/*
 * Defence report. YouWereAttackedWindow creates one YouWereAttackedElement per battle log entry,
 * up to the NotifyDefenceCount counter, and sums their rating and resource changes into totals.
 * Every way of closing the window sends a request to reset the defence notification.
 */
using System.Collections.Generic;
using Heroes.Common;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using UnityEngine;

/// <summary>
/// Row for one battle; Rating and Resources hold the change as seen by the local player.
/// </summary>
public class YouWereAttackedElement : MonoBehaviour {
	public int Rating {get; set;}

	public ItemStorage Resources {get; set;}

	public void Init(BattleLogEntry entry) {
		long attackerId = entry.Attacker.PlayerId;

		GameUtils.SetPlayerInfo(GameManager.NetworkConnection, gameObject, attackerId);
		gameObject.SetTextId("ResultText", entry.WinningPlayerId == GameManager.NetworkConnection.PublicProfile.Id ? "result_win" : "result_lose");
		Utils.SetElapsedTime(GameManager.NetworkConnection, transform.ForceFindRec("TimeElapsed").gameObject, entry.Time);

		Resources = entry.ResourcesStolen.Clone();
		Rating = entry.RatingAdded;

		// As defender the player loses what was stolen, so an entry with 12 rating added and 100
		// gold stolen gives -12 and -100.
		if(GameManager.NetworkConnection.PublicProfile.Id == entry.Defender.PlayerId) {
			Rating = -Rating;
			Resources.Multiply(-1);
		}

		gameObject.SetItemStorage("ResourcesStolen", Resources);
		transform.FindRec("Rating").gameObject.SetText("Count", Utils.WithSign(Rating));
	}

	string GetText(string textId) {
		return GameEngine.Localization.GetText(textId);
	}

	void Start () {
		
	}

	void Update () {
		
	}
}

public class YouWereAttackedWindow : Window {
	List<BattleLogEntry> _logs;
	List<GameObject> _queue = new List<GameObject>();

	public void Init(List<BattleLogEntry> logs) {
		_logs = logs;

		SetLogList(_logs);
	}

	public void SetLogList(List<BattleLogEntry> logList) {
		// Rows from an earlier call are destroyed first, so repeated calls do not stack rows.
		foreach(GameObject el in _queue) {
			Utils.Destroy(el);
		}

		int count = GameManager.NetworkConnection.PrivateProfile.Counters.NotifyDefenceCount;
		ItemStorage resources = new ItemStorage();
		int rating = 0;

		_queue.Clear();

		foreach(BattleLogEntry entry in logList) {
			// With a counter of 2 and five entries, only the first two entries are shown and
			// summed.
			if(count <= 0) {
				break;
			}
			--count;

			GameObject obj = CreateQueueElement();
			YouWereAttackedElement el = obj.AddComponent<YouWereAttackedElement>();

			el.Init(entry);

			resources.Add(el.Resources);
			rating += el.Rating;
		}

		// Flips the summed change so the loss total shows as positive: rows of -100 and -50 gold
		// give 150 lost.
		resources.Multiply(-1);

		transform.ForceFindRec("RatingTotal").gameObject.SetText("Count", Utils.WithSign(rating));
		gameObject.InstantiateFromPrefab("ResourcesLostTotal", "ResourcePrefab", resources);
	}

	GameObject CreateQueueElement() {
		GameObject eventRecord = gameObject.Instantiate("Prefab");

		_queue.Add(eventRecord);

		return eventRecord;
	}

	protected override void OnInitialize() {
		base.OnInitialize();

		gameObject.ApplyClickAction("Ok", () => {
			Stop();
		});

		gameObject.ApplyClickActionRec("Close", () => {
			Stop();
		});

		gameObject.ApplyClickAction("More", () => {
			GameManager.WindowManager.Create<BattleLogWindow>("Windows/BattleLogWindow", (BattleLogWindow wnd) => {
				wnd.IsDeleteOnStop = true;
				wnd.IsModal = true;
				wnd.Run();
				wnd.Init();
			});
			Stop();
		});
	}

	public override void Stop() {
		base.Stop();

		// Runs on every Stop, including those triggered by Ok, Close and More.
		GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(new ResetDefenceNotificationRequest());
	}

	public override void Run() {
		base.Run();
	}
}

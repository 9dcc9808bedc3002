/*
 * Shows a paged, scrollable battle log with Attack, Defence and Online tabs. OnInitialize must run
 * first, because it hides the row prefab and binds the tab buttons. Init then creates the
 * DynamicListScroller, which calls OnRequestItems for each page. That coroutine fetches entries
 * for the current list type, clones the prefab and lets BattleLogElement fill each row. Switching
 * tabs stores the new type and resets the scroller so that paging starts again.
 */
using Heroes.Common.Game;
using Heroes.Common.Operations;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleLogWindow : Window
{
	private GameObject _queueElementPrefab;
	private BattleLogListRequest.ListType _currentListType;
	private DynamicListScroller _dynamicListScroller;

	public BattleLogWindow()
	{

	}

	public void Init()
	{
		// The first call runs before the scroller exists, so its null check skips Reset and only
		// sets the list type.
		SetLogList(BattleLogListRequest.ListType.Defence);

		_dynamicListScroller = gameObject.RequireComponent<DynamicListScroller>();
		_dynamicListScroller.Init(OnRequestItems, 10);
	}

	private IEnumerator OnRequestItems(DynamicListScroller.Request request)
	{
		List<BattleLogEntry> logs = null;
		bool finished = false;
		// The callback sets flags that the loop below polls once per frame until the response
		// arrives.
		GameManager.NetworkConnection.CommonLogic.RequestBattleLogs(_currentListType, request.Offset, request.Count, (response) =>
         {
            logs = response;
            finished = true;
         });

		while (!finished)
		{
			yield return new WaitForEndOfFrame();
		}

		foreach (BattleLogEntry log in logs)
		{
			GameObject obj = CreateQueueElement();
			yield return request.Wait();
			BattleLogElement questElement = obj.AddComponent<BattleLogElement>();
			// Each row is filled through its own coroutine before it is shown and handed to the
			// scroller.
			yield return questElement.Init(request, this, log);

			obj.SetActive(true);
			request.Respond(obj);
			yield return request.Wait();
		}

		// A page shorter than asked marks the end of the list with Respond(null). For example, 4
		// entries for a request of 10 ends it. An empty first page swaps in EmptyContent.
		if(request.Count > logs.Count)
		{
			request.Respond(null);
			// If there's no logs at all - show empty content
			if(request.Offset == 0 && logs.Count == 0)
			{
				Utils.SetVisible(gameObject, "EmptyContent", true);
				Utils.SetVisible(gameObject, "ScrollContent", false);
			}
		}
	}

	public void SetLogList(BattleLogListRequest.ListType listType)
	{
		// Any empty view left from the previous tab is cleared before the new list loads.
		Utils.SetVisible(gameObject, "EmptyContent", false);
		Utils.SetVisible(gameObject, "ScrollContent", true);

		_currentListType = listType;
		if (_dynamicListScroller != null)
		{
			_dynamicListScroller.Reset();
		}
	}

	private GameObject CreateQueueElement()
	{
		GameObject obj = Instantiate(_queueElementPrefab);
		// Rows are placed under the prefab's parent, with local transform values kept.
		obj.transform.SetParent(_queueElementPrefab.transform.parent, false);

		return obj;
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();

		_queueElementPrefab = transform.FindRec("Prefab").gameObject;
		_queueElementPrefab.SetActive(false);

		Utils.ApplyClickAction(gameObject, "Attack", () =>
		{
			SetLogList(BattleLogListRequest.ListType.Attack);
		});

		Utils.ApplyClickAction(gameObject, "Defence", () =>
		{
			SetLogList(BattleLogListRequest.ListType.Defence);
		});

		Utils.ApplyClickAction(gameObject, "Online", () =>
		{
			SetLogList(BattleLogListRequest.ListType.Online);
		});
	}

	public override void Run()
	{
		base.Run();
	}
}

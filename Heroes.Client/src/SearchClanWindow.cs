/*
 * Lets the player search clans by text and open one to join, or open the form to create a new
 * clan. Each search replaces every listed row with the returned clans. A successful join or
 * creation stops this window through the callback passed to the child window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Operations;

public class SearchClanWindow : Window
{
	#region Public methods

	public SearchClanWindow()
	{
	}

	public void Init()
	{
		var clanLogic = GameManager.NetworkConnection.ClanLogic;
	}

	private SearchClanElement CreateQueueElement(ClanInfo clan)
	{
		// Each row is named after the clan id, and its own join button opens that clan's join
		// window.
		var go = Utils.Instantiate(gameObject, "Prefab");
		go.name = clan.Id.ToString();
		var queueElement = go.AddComponent<SearchClanElement>();
		queueElement.Init(clan);

		Utils.ApplyClickAction(queueElement.gameObject, "JoinButton", () =>
		{
			JoinClanWindow.Show(this, clan.Id, () =>
			{
				// close search wnd
				Stop();
			});
		});

		_queue.Add(queueElement);
		return queueElement;
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();

		_scrollRect = Utils.FindComponent<MyScrollRect>(gameObject, "ScrollRect");

		Utils.ApplyClickAction(gameObject, "SearchButton", () =>
		{
			InputField input = Utils.FindComponent<InputField>(gameObject, "InputField");
			GameManager.NetworkConnection.ClanLogic.FindClan(input.text, result =>
			{
				// Old rows are destroyed and the list is cleared before the new results are added,
				// so results from earlier searches never pile up.
				foreach(var queueElem in _queue)
				{
					Utils.Destroy(queueElem.gameObject);
				}
				_queue.Clear();

				foreach(var clan in result.Clans)
				{
					CreateQueueElement(clan);
				}
			});
		});
		Utils.ApplyClickAction(gameObject, "CreateButton", () =>
		{
			GameManager.WindowManager.Create<CreateClanWindow>("Windows/CreateClanWindow", wnd =>
			{
				wnd.IsDeleteOnStop = true;
				wnd.IsModal = true;
				wnd.Run();
				wnd.Init(CreateClanWindow.WndType.Create, () =>
				{
					// close search wnd
					Stop();
				});
			});
		});

	}

	public override void Run()
	{
		base.Run();
	}
	#endregion

	#region Private members

	private MyScrollRect _scrollRect;
	private List<SearchClanElement> _queue = new List<SearchClanElement>();

	#endregion
}

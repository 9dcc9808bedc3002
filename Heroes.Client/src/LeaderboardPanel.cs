/*
 * Feeds server leaderboard pages into a DynamicListScroller. The scroller runs the coroutine with
 * an offset and a count; the coroutine sends a GetLeaderboardRequest, waits frame by frame for the
 * reply, then builds one LeaderboardEntry row per record and hands each row back through
 * request.Respond. Rows are clones of a hidden LeaderboardEntryPrefab child. Init must run before
 * any request, since the coroutine reads the stored id, group and rewards.
 */
using System;
using System.Collections.Generic;
using Heroes.Common;
using Heroes.Common.Game;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Time = Heroes.Common.NetworkFramework.Time;

public class LeaderboardPanel : MonoBehaviour
{
    private string _leaderboardId;
    private string _groupId;
    private List<ItemStorage> _rewards;
    private int _myPos;

    DynamicListScroller _dynamicListScroller;

    GameObject _queueElementPrefab;

    public Window ParentWnd { get; private set; }

    public virtual void Init(Window parentWnd, string leaderboardId, string groupId, List<ItemStorage> rewards)
    {
        ParentWnd = parentWnd;
        _leaderboardId = leaderboardId;
        _groupId = groupId;
        _rewards = rewards;
        _queueElementPrefab = transform.FindRec("LeaderboardEntryPrefab").gameObject;
        // The template is deactivated so it never shows as a row; each clone is activated only
        // after it is created.
        _queueElementPrefab.SetActive(false);
        _dynamicListScroller = gameObject.RequireComponent<DynamicListScroller>();
        _dynamicListScroller.Init(OnLeagueTableRequestItems, 10, false, true);
    }

    private System.Collections.IEnumerator OnLeagueTableRequestItems(DynamicListScroller.Request request)
    {
        var op = new GetLeaderboardRequest
        {
            Id = _leaderboardId,
            Group = _groupId,
            Offset = request.Offset,
            Count = request.Count,
        };
        GetLeaderboardResponse resp = null;
        var finished = false;

        // The callback stores the response and sets finished, and the loop below polls once per
        // frame until that happens.
        GameManager.NetworkConnection.Protocol.SendBsonOperation(op, delegate (OperationResponse response)
        {
            finished = true;
            resp = response.Extract<GetLeaderboardResponse>();
        });

        while (!finished)
        {
            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < resp.Data.Count; ++i)
        {
            var entry = resp.Data[i];
            // The place is absolute across pages. Example: offset 20 and i = 3 give place 23,
            // which is shown as "24".
            int place = i + request.Offset;
            
            yield return request.Wait(false);

            var queueElement = CreateQueueElement();
            yield return request.Wait(false);

            queueElement.SetActive(true);
            var dynamicListScrollerElement = queueElement.AddComponent<LeaderboardEntry>();
            dynamicListScrollerElement.Init(ParentWnd, place, entry, _rewards);

            request.Respond(queueElement);
            yield return request.Wait(false);
        }

        // When the server returned fewer records than were requested, a null response follows the
        // rows.
        if (request.Count > resp.Data.Count)
        {
            request.Respond(null);
        }
    }

    GameObject CreateQueueElement()
    {
        var obj = UnityEngine.Object.Instantiate(_queueElementPrefab);
        // Passing false to SetParent keeps the clone's local transform values, and the clone is
        // then placed at the local origin under the template's parent.
        obj.transform.SetParent(_queueElementPrefab.transform.parent, false);
        obj.transform.localPosition = Vector3.zero;
        return obj;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}

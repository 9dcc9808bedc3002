/*
 * Lists all game events in three blocks, one GameEventListWindowElement per event: scheduled
 * events first, then running ones, then finished ones. Every event is compared against a single
 * CurrentThinkTime read taken at the start. Because the three time tests do not overlap, each
 * event lands in exactly one block.
 */
using System;
using System.Collections.Generic;
using Heroes.Common;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class GameEventListWindow : Window
{
    private MyScrollRect _scrollRect;

    public void Init()
    {
        var time = GameManager.NetworkConnection.CurrentThinkTime;

        var sortedEvents = new List<GameEventData>(GameManager.NetworkConnection.GameEventsLogic.EventList);

        //processing scheduled events
        sortedEvents.Sort((l, r) => l.StartTime.CompareTo(r.StartTime) * -1);

        foreach (var e in sortedEvents)
        {
            if (time < e.StartTime)
            {
                var obj = Utils.Instantiate(gameObject, "Prefab");
                obj.RequireComponent<GameEventListWindowElement>().Init(this, e);
            }
        }

        // Running and finished events are both ordered by end time, latest first; the finished
        // loop reuses this same sort. Example: events ending at 10 and 20 are listed with the one
        // ending at 20 first.
        sortedEvents.Sort((l, r) => l.EndTime.CompareTo(r.EndTime) * -1);
        foreach (var e in sortedEvents)
        {
            if (time >= e.StartTime && time < e.EndTime)
            {
                var obj = Utils.Instantiate(gameObject, "Prefab");
                obj.RequireComponent<GameEventListWindowElement>().Init(this, e);
            }
        }

        //processing finished events
        foreach (var e in sortedEvents)
        {
            if (time >= e.EndTime)
            {
                var obj = Utils.Instantiate(gameObject, "Prefab");
                obj.RequireComponent<GameEventListWindowElement>().Init(this, e);
            }
        }
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    public override void Run()
    {
        base.Run();
    }

    public override void Stop()
    {
        base.Stop();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}

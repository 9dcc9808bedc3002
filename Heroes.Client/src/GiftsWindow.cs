/*
 * Shows the player's gifts as GiftsElement objects held in _queue, matching the gift list of the
 * private profile. Init destroys every existing element and rebuilds the list from the profile.
 * Each new element is sorted in newest first and moved to the matching sibling index. An element
 * removes itself through the callback it gets at creation, and the list is then synced with the
 * profile again.
 */
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Heroes.Common.Tools;
using UnityEngine;
using System.Collections.Generic;
using System;

public class GiftsWindow : Window
{
    public void Init()
    {
        foreach (var elem in _queue)
        {
            Utils.Destroy(elem.gameObject);
        }
        _queue.Clear();
        UpdateList();
    }

    void UpdateList()
    {
        foreach(var gift in GameManager.NetworkConnection.PrivateProfile.Gifts)
        {
            // Matches with ==, so an element is reused only for the same gift; any unmatched gift
            // gets a new element.
            var queueElement = _queue.Find(elem => elem.Gift == gift);
            if (queueElement == null)
            {
                CreateQueueElement(gift);
            }
            else
            {
                queueElement.Gift = gift;
            }
        }
    }

    void RemoveQueueElement(GiftsElement elem)
    {
        _queue.Remove(elem);
        Destroy(elem.gameObject);
        UpdateList();
    }

    GiftsElement CreateQueueElement(Gift gift)
    {
        var obj = Utils.Instantiate(gameObject, "GiftPrefab");
        var elem = obj.AddComponent<GiftsElement>();
        elem.Init(this, gift, () =>
        {
            RemoveQueueElement(elem);
        });
        _queue.Add(elem);
        Reposition();
        return elem;
    }

    void Reposition()
    {
        if (_queue.Count == 0)
        {
            return;
        }
        // Sorts by CreationTime, newest first: times 5, 9, 7 become 9, 7, 5. Equal times keep
        // their order because the sort is stable.
        StableSort.Sort(_queue, (left, right) =>
        {
            var res = left.Gift.CreationTime.CompareTo(right.Gift.CreationTime);
            return res * -1;
        });
        for (int i = 0; i < _queue.Count; ++i)
        {
            _queue[i].transform.SetSiblingIndex(i);
        }
    }

    List<GiftsElement> _queue = new List<GiftsElement>();

    QuestTag _currentTag;

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    public override void Run()
    {
        base.Run();
    }
}

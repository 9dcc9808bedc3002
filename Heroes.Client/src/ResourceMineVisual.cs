/*
 * Shows a fill level as a row of icons. Children FullIconN and EmptyIconN are found lazily, and
 * for the fraction from the callback set in Init, the first icons show full and the rest empty.
 * Work is skipped when the number of full icons has not changed.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class ResourceMineVisual : MonoBehaviour
{
    //---------------------------------------------------------------------------------
    Func<float> _getPercent;
	
    List<Transform> _fullIcons;
    List<Transform> _emptyIcons;

    int _visibleFullIcons = -1;

    void Update()
    {
        UpdateResourceIcons();
    }

    public void Init(Func<float> getPercent)
    {
        _getPercent = getPercent;
        // Clearing the lists makes the next update search for the icons again.
        _fullIcons = null;
        _emptyIcons = null;
        UpdateResourceIcons();
    }

    public void ForceUpdateIcons()
    {
        // -1 never matches a real count, so the next update redraws.
        _visibleFullIcons = -1;
        UpdateResourceIcons();
    }

    void UpdateResourceIcons()
    {
        if (!GameManager.IsInGameState)
            return;

        if (_fullIcons == null)
        {
            _fullIcons = new List<Transform>();
            _emptyIcons = new List<Transform>();
            // Scans FullIcon1, FullIcon2 and so on until neither name of a pair exists; a missing
            // one of a pair is kept as null so the indices stay aligned.
            for (int i = 1;; i++)
            {
                Transform f = transform.FindRec("FullIcon" + i.ToString());
                Transform e = transform.FindRec("EmptyIcon" + i.ToString());
                if (f == null && e == null)
                    break;
                _fullIcons.Add(f);
                _emptyIcons.Add(e);
            }
        }
        if (_fullIcons.Count == 0 && _emptyIcons.Count == 0)
            return;

        if (_getPercent == null)
            return;

        // Splits the range into count+1 steps: with 4 icons, 0.5 gives 2, 0.79 gives 3, and only
        // 0.8 or more gives all 4 (1.0 gives 5, capped to 4).
        int newCount = (int)((_fullIcons.Count + 1) * _getPercent());
        newCount = Mathf.Min(newCount, _fullIcons.Count);
        if (_visibleFullIcons == newCount)
            return;
        _visibleFullIcons = newCount;
        for (int i = 0; i < newCount; i++)
        {
            if (_fullIcons[i] != null)
                _fullIcons[i].gameObject.SetActive(true);
            if (_emptyIcons[i] != null)
                _emptyIcons[i].gameObject.SetActive(false);
        }
        for (int i = newCount; i < _fullIcons.Count; i++)
        {
            if (_fullIcons[i] != null)
                _fullIcons[i].gameObject.SetActive(false);
            if (_emptyIcons[i] != null)
                _emptyIcons[i].gameObject.SetActive(true);
        }
    }
}

/*
 * Shows a badge with the number of Finished quests whose tag is in the given list, and hides the
 * badge when the count is zero. Every quest state change recounts across all quest balance data.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using UnityEngine;

public class QuestsFinishedCountNotifier : MonoBehaviour
{
    private List<QuestTag> _tags;

    public QuestsFinishedCountNotifier()
    {
    }

    public void Init(List<QuestTag> tags)
    {
        _tags = tags;

        GameManager.NetworkConnection.SessionData.QuestStateChangedEvent +=
            SessionData_QuestClosedEvent;

        // Draws the initial count; the handler ignores its argument, so null is enough.
        SessionData_QuestClosedEvent(null);
    }

    private void SessionData_QuestClosedEvent(Quest arg)
    {
        int count = 0;
        foreach (Quest quest in Heroes.Common.Balance.Balance.QuestBalance.Data)
        {
            if (_tags.Contains(quest.Tag) && quest.GetState(GameManager.NetworkConnection.QuestExecutionContext) == QuestState.Finished)
            {
                count++;
            }
        }

        gameObject.SetActive(count > 0);
        GameUtils.SetNotifierText(gameObject, count);
    }
}

/*
 * Keeps a short stack of popup messages, each made from "MessagePrefab". A message is removed when
 * clicked, when its timer runs out, or when it is the oldest and the stack reaches its limit.
 * Reset destroys every message still listed.
 */
using System.Collections;
using System.Collections.Generic;
using Heroes.Common.Game;
using UnityEngine;

public class PopupMessages : Window
{
    private LinkedList<GameObject> _messages = new LinkedList<GameObject>();

    public PopupMessages()
    {
    }

    public void ShowMessage(PopupMessageType type, string text, float time = 2f)
    {
        if (!this)
        {
            Debug.LogError("ahtung!");
        }
        GameObject msg = Utils.Instantiate(gameObject, "MessagePrefab");
        Utils.ApplyClickAction(msg, () =>
        {
            _messages.Remove(msg);
            Utils.Destroy(msg);
        });
        Utils.SetText(msg, "Text", text);
        // All type panels are hidden and only the one named after the type plus "Panel" is shown,
        // e.g. "ErrorPanel".
        Transform panel = msg.transform.FindRec("Panels");
        for (int i = 0; i < panel.childCount; ++i)
        {
            panel.GetChild(i).gameObject.SetActive(false);
        }
        Utils.SetVisible(msg, type + "Panel", true);
        msg.transform.SetAsLastSibling();
        _messages.AddLast(msg);
        GameManager.Instance.StartCoroutine(HideMessage(msg, time));

        // The check runs after adding, so reaching 5 drops the oldest and at most 4 messages stay
        // listed.
        if (_messages.Count >= 5)
        {
            Utils.Destroy(_messages.First.Value);
            _messages.RemoveFirst();
        }
    }

    public void Reset()
    {
        foreach (var msg in _messages)
        {
            Utils.Destroy(msg);
        }
        _messages.Clear();
        StopAllCoroutines();
    }

    private IEnumerator HideMessage(GameObject msg, float time)
    {
        yield return new WaitForSeconds(time);
        // The message may already have been destroyed by a click, by the limit or by Reset, so it
        // is removed only if still alive.
        if (Utils.IsAlive(msg))
        {
            _messages.Remove(msg);
            Utils.Destroy(msg);
        }
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        // Messages go on their own layer and are skipped by go-back navigation.
        Layer = WindowLayers.GameMessages;
        IgnoreGoBack = true;
    }
}

/*
 * Keeps a client-side copy of game events and per-event player scores, built from the
 * GameEventListEvent messages that the constructor subscribes to. Each message merges updates,
 * removals and scores into the stored collections. It then raises OnGameEventListChanged with the
 * live list, which is the same instance EventList returns.
 */
using System;
using System.Collections.Generic;
using Heroes.Client.NetworkClient;
using Heroes.Common.Operations;

public class GameEventsLogic
{
  private NetworkConnection _netConnection;
  private List<ISubscription> _subscriptions = new List<ISubscription>();

  private List<GameEventData> _events = new List<GameEventData>();
  private Dictionary<long, GameEventPlayerScoreData> _scores = new Dictionary<long, GameEventPlayerScoreData>();

  private WeakEvent<List<GameEventData>> _gameEventListChanged = new WeakEvent<List<GameEventData>>();
  public event WeakEvent<List<GameEventData>>.EventDelegate OnGameEventListChanged
  {
    add { _gameEventListChanged.Add(value); }
    remove { _gameEventListChanged.Remove(value); }
  }
  public List<GameEventData> EventList
  {
    get { return _events; }
  }
  public GameEventPlayerScoreData GetScoreData(long eventId)
  {
    GameEventPlayerScoreData data = null;
    // An unknown id yields a new empty record carrying that id; the record is not stored.
    if (!_scores.TryGetValue(eventId, out data))
      data = new GameEventPlayerScoreData { Id = eventId };

    return data;
  }

  public bool IsGamblingGameEventActive()
  {
    for (int i = 0; i < _events.Count; i++)
    {
      var e = _events[i];

      if (e.TextVariables == null)
        continue;
      
      // An event counts as active from StartTime up to but not including EndTime, so at exactly
      // EndTime it is already over.
      if (_netConnection.CurrentThinkTime < e.StartTime || _netConnection.CurrentThinkTime >= e.EndTime)
        continue;

      for (int j = 0; j < e.TextVariables.Count; j++)
      {
        if (e.TextVariables[j].Key == GameEventData.ForceShowGamblingGameButtonVariable)
          return true;
      }
    }
    return false;
  }
  
  public GameEventsLogic(NetworkConnection netConnection)
  {
    _netConnection = netConnection;
    _subscriptions.Add(_netConnection.EventHandler.Subscribe<GameEventListEvent>(OnEvent));
  }
  public static string CreateLeaderboardId(long eventId)
  {
    return "GameEvent/" + eventId;
  }
  private void OnEvent(GameEventListEvent e)
  {
    if (e.Updated != null)
    {
      foreach (var data in e.Updated)
      {
        // Replacing by Id keeps one entry per event; an updated event moves to the end of the
        // list.
        _events.RemoveAll(x => x.Id == data.Id);
        _events.Add(data);
      }
    }

    if (e.Removed != null)
    {
      // Removals run after updates, so an id present in both lists ends up removed.
      foreach (var removed in e.Removed)
      {
        _events.RemoveAll(x => x.Id == removed);
      }
    }

    if (e.ScoreData != null)
    {
      foreach (var score in e.ScoreData)
      {
        // Scores are upserted by Id and never deleted, even when their event is removed.
        _scores[score.Id] = score;
      }
    }

    if (_gameEventListChanged != null)
      _gameEventListChanged.Raise(_events);
  }
}

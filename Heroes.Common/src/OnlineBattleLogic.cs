/*
 * Drives matchmaking for online and training battles through a small client-side state machine. A
 * search method stores one state callback, sends SearchOnlineBattleRequest and moves to a
 * preparing state. Server state events then trigger an automatic accept of a found enemy and start
 * the battle once it is approved, and each event is forwarded to the stored callback. Availability
 * events are kept and replayed to every new subscriber.
 */
using System;
using System.Collections.Generic;
using Heroes.Client.NetworkClient;
using Heroes.Common.Game.Battle;
using Heroes.Common.Operations;

public class OnlineBattleLogic
{
  private NetworkConnection _netConnection;
  private List<ISubscription> _subscriptions = new List<ISubscription>();

  /// <summary>
  /// Last availability event received; it starts as a default-constructed instance so that new
  /// subscribers always get a value.
  /// </summary>
  private OnlineBattleAvailabilityEvent _onlineBattleAvailabilityEvent = new OnlineBattleAvailabilityEvent();
  private WeakEvent<OnlineBattleAvailabilityEvent> _onlineBattleAvailabilityEventReceived = new WeakEvent<OnlineBattleAvailabilityEvent>();

  public event WeakEvent<OnlineBattleAvailabilityEvent>.EventDelegate OnlineBattleAvailabilityEventReceived
  {
    // Adding a handler invokes it immediately with the current availability, so subscribers need
    // not wait for the next server event.
    add { _onlineBattleAvailabilityEventReceived.Add(value); value(_onlineBattleAvailabilityEvent); }
    remove { _onlineBattleAvailabilityEventReceived.Remove(value); }
  }
  public NetworkConnection NetworkConnection
  {
    get { return _netConnection; }
  }

  public OnlineBattleLogic(NetworkConnection netConnection)
  {
    _netConnection = netConnection;
    _subscriptions.Add(_netConnection.EventHandler.Subscribe<OnlineBattleStateEvent>(OnOnlineBattleStateEvent));
    _subscriptions.Add(_netConnection.EventHandler.Subscribe<OnlineBattleAvailabilityEvent>(OnOnlineBattleAvailabilityEvent));
  }
  private Action<OnlineBattleStateEvent> _onStateChanged;
  public void SearchOnlineBattle(Action<OnlineBattleStateEvent> onStateChanged)
  {
    // Only one callback is kept, so a new search replaces the previous one.
    _onStateChanged = onStateChanged;
    NetworkConnection.Protocol.SendBsonOperation(new SearchOnlineBattleRequest { Mode = SearchOnlineBattleRequest.SearchMode.OnlineBattle });
    _state = State.PreparingRating;
  }

  public void TrainingWaitForEnemy(Action<OnlineBattleStateEvent> onStateChanged)
  {
    _onStateChanged = onStateChanged;
    NetworkConnection.Protocol.SendBsonOperation(new SearchOnlineBattleRequest { Mode = SearchOnlineBattleRequest.SearchMode.TrainingWait });
    _state = State.PreparingTraining;
  }

  public void TrainingSearchForEnemyWithId(long id, Action<OnlineBattleStateEvent> onStateChanged)
  {
    _onStateChanged = onStateChanged;
    NetworkConnection.Protocol.SendBsonOperation(new SearchOnlineBattleRequest { Mode = SearchOnlineBattleRequest.SearchMode.TrainingSearch, TrainingEnemyId = id });
    _state = State.PreparingTraining;
  }

  public void StopSearchOnlineBattle()
  {
    // The callback is cleared first, so state events that arrive after the stop are not forwarded.
    _onStateChanged = null;
    NetworkConnection.Protocol.SendBsonOperation(new StopSearchOnlineBattleRequest());
    _state = State.Idle;
  }

  public void AcceptBattle()
  {
    // Manual accept and reject act only during a rated search.
    if (_state == State.PreparingRating)
      NetworkConnection.Protocol.SendBsonOperation(new AcceptEnemyRequest { Accept = true });
  }
  public void RejectBattle()
  {
    if (_state == State.PreparingRating)
    {
      _state = State.Idle;
      NetworkConnection.Protocol.SendBsonOperation(new AcceptEnemyRequest { Accept = false });
    }
  }
  
  public enum State
  {
    Idle,
    PreparingTraining,
    PreparingRating,
  }
  private State _state;
  private void OnOnlineBattleStateEvent(OnlineBattleStateEvent stateEvent)
  {
    if (stateEvent.State == OnlineBattleStateEvent.enState.EnemyFound)
    {
      // In both preparing states a found enemy is accepted at once; in Idle nothing is sent.
      if (_state == State.PreparingTraining)
      {
        NetworkConnection.Protocol.SendBsonOperation(new AcceptEnemyRequest { Accept = true });
      }
      else if (_state == State.PreparingRating)
      {
        NetworkConnection.Protocol.SendBsonOperation(new AcceptEnemyRequest { Accept = true });
      }
    }
    else if (stateEvent.State == OnlineBattleStateEvent.enState.BattleApproved)
      NetworkConnection.StartOnlineBattle(delegate(BattleResults results) { });

    // The callback is captured before it is cleared, so the final BattleApproved or Error event
    // still reaches the caller; after that the logic returns to Idle.
    Action<OnlineBattleStateEvent> cb = _onStateChanged;
    if (stateEvent.State == OnlineBattleStateEvent.enState.BattleApproved || stateEvent.State == OnlineBattleStateEvent.enState.Error)
    {
      _onStateChanged = null;
      _state = State.Idle;
    }
    
    if (cb != null)
      cb(stateEvent);
  }
  private void OnOnlineBattleAvailabilityEvent(OnlineBattleAvailabilityEvent e)
  {
    // The stored copy is updated before raising, so handlers added later replay this event.
    _onlineBattleAvailabilityEvent = e;
    if (_onlineBattleAvailabilityEventReceived != null)
      _onlineBattleAvailabilityEventReceived.Raise(e);
  }
}

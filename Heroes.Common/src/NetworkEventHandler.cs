/*
 * Routes incoming server events to subscribers by operation code. Subscribe registers, for each
 * code, a WeakEvent and a deserializer for the subscriber's event type. OnEvent deserializes the
 * BSON payload once and raises it to every wrapper registered for that code.
 */
using System;
using System.Collections.Generic;
using Heroes.Client.NetworkClient;
using Heroes.Common;
using Heroes.Common.Operations;

public class NetworkEventHandler
{
  private struct Data
  {
    public WeakEvent<IOperation> Event;
    public Func<OperationEvent, IOperation> OpCreator;
  }

  private class SubscriptionObject<TEvent> : ISubscription
  {
    private Action<TEvent> _onEvent;
    public SubscriptionObject(Action<TEvent> handler)
    {
      _onEvent = handler;
    }
    public void Notify(IOperation op)
    {
      if (_onEvent != null)
        _onEvent((TEvent) op);
    }
    public void Unsubscribe()
    {
      // Clearing the handler mutes this wrapper; it stays registered, so Notify does nothing.
      _onEvent = null;
    }
  }

  private Client _client;
  private Dictionary<int, Data> _handlers = new Dictionary<int, Data>();
  public NetworkEventHandler(Client client)
  {
    _client = client;
  }
  public ISubscription Subscribe<TEvent>(Action<TEvent> handler) where TEvent : IOperation, new()
  {
    // A throwaway instance is created only to read the operation code for TEvent.
    var typeValueObject = new TEvent();
    Data data = default(Data);
    if (!_handlers.TryGetValue(typeValueObject.Code, out data))
    {
      data = new Data
      {
        Event = new WeakEvent<IOperation>(),
        OpCreator = delegate(OperationEvent operationEvent)
        {
          return BsonHelper.FromBson<TEvent>(operationEvent.Data);
        }
      };
      _handlers.Add(typeValueObject.Code, data);
    }

    var obj = new SubscriptionObject<TEvent>(handler);
    // Data is a struct copy, but Event is a shared reference, so adding a handler here reaches the
    // stored entry.
    data.Event.Add(obj.Notify);
    return obj;
  }

  public bool OnEvent(OperationEvent operationEvent)
  {
    Data data = default(Data);
    if (_handlers.TryGetValue(operationEvent.OperationCode, out data))
    {
      data.Event.Raise(data.OpCreator(operationEvent));
      return true;
    }
    return false;
  }
}

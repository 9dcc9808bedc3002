using System;
using System.Collections.Generic;

namespace Heroes.Common.Tools
{
	/// <summary>
	/// Publish/subscribe box whose messages travel with one argument (the quest execution context
	/// of the profile they concern). A message goes to every subscriber of its own class or of a
	/// class or interface it derives from, so a message published as IQuestMessage still reaches
	/// the subscribers of its class. Subscribers get it in the order they subscribed.
	/// </summary>
	public class MessageBoxArg1<TArg>
	{
		private abstract class Subscription : Heroes.Common.Tools.MessageBox.ISubscription
		{
			private MessageBoxArg1<TArg> _box;

			protected Subscription(MessageBoxArg1<TArg> box)
			{
				_box = box;
			}

			public bool IsSubscribed
			{
				get { return _box != null; }
			}

			public abstract Type MessageType { get; }

			public abstract void Deliver(TArg arg, object msg);

			/// <summary>
			/// A second call does nothing.
			/// </summary>
			public void Unsubscribe()
			{
				if (_box != null)
				{
					_box._subscriptions.Remove(this);
					_box = null;
				}
			}
		}

		private class Subscription<TMessage> : Subscription
		{
			private Action<TArg, TMessage> _onMsg;

			public Subscription(MessageBoxArg1<TArg> box, Action<TArg, TMessage> onMsg) : base(box)
			{
				_onMsg = onMsg;
			}

			public override Type MessageType
			{
				get { return typeof(TMessage); }
			}

			public override void Deliver(TArg arg, object msg)
			{
				_onMsg(arg, (TMessage)msg);
			}
		}

		private readonly List<Subscription> _subscriptions = new List<Subscription>();

		/// <summary>
		/// A null message is not delivered. A subscription made while a message is delivered gets
		/// the next one; a subscription ended then gets no more, not even this one.
		/// </summary>
		public void Publish<TMessage>(TArg arg, TMessage msg)
		{
			if (msg == null)
			{
				return;
			}

			Type msgType = msg.GetType();
			foreach (var subscription in _subscriptions.ToArray())
			{
				if (subscription.IsSubscribed && subscription.MessageType.IsAssignableFrom(msgType))
				{
					subscription.Deliver(arg, msg);
				}
			}
		}

		public Heroes.Common.Tools.MessageBox.ISubscription Subscribe<TMessage>(Action<TArg, TMessage> onMsg)
		{
			var subscription = new Subscription<TMessage>(this, onMsg);
			_subscriptions.Add(subscription);
			return subscription;
		}
	}
}

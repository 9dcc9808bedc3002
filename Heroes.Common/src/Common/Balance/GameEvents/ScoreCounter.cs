/*
 * Turns subscribed messages into event score. Activate stores the receiver, drops any earlier
 * subscription, then takes the one that DoActivate returns; subclasses override DoActivate.
 * AddScore forwards score only when the home town's level reaches the event balance minimum.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Tools.MessageBox;

namespace Heroes.Common.Balance.GameEvents
{
	/// <summary>
	/// score counter
	/// </summary>
	public class ScoreCounter
	{
		private Heroes.Common.Tools.MessageBox.ISubscription _subscription;
		private IScoreReciever _scoreConsumer;

		public void Activate(IScoreReciever scoreConsumer)
		{
			_scoreConsumer = scoreConsumer;
			// Unsubscribing before subscribing again means a repeated Activate leaves only one
			// live subscription.
			Deactivate();
			_subscription = DoActivate();
		}

		public void Deactivate()
		{
			if (_subscription != null)
			{
				_subscription.Unsubscribe();
				// The handle is cleared, so a second Deactivate does nothing.
				_subscription = null;
			}
		}

		public virtual void FillTextVariables(List<KeyValuePair<string, object>> variables)
		{
		}

		protected void AddScore(IQuestExecutionContext context, int score)
		{
			// Example: with MinTownhallLevel 5, a level 4 home town adds nothing, and level 5
			// passes the score on.
			if ((context.GetCustomData(typeof(Game.PrivateProfile)) as Game.PrivateProfile).MapManager.HomeTown.GetComponent<Game.Map.TypeLevelComponent>().BalanceData.Level >= Balance.GameEventsBalance.MinTownhallLevel)
			{
				_scoreConsumer.AddScore(context, score);
			}
		}

		protected virtual Heroes.Common.Tools.MessageBox.ISubscription DoActivate()
		{
			// The base counter subscribes to nothing, so it never produces score.
			return null;
		}

		protected Heroes.Common.Tools.MessageBox.ISubscription Subscribe<TMessage>(Action<IQuestExecutionContext, TMessage> onMsg)
		{
			return Balance.Instance.Subscribe<TMessage>((context, msg) =>
			{
				onMsg(context, msg);
			});
		}
	}
}

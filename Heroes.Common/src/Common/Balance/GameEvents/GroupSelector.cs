/*
 * Splits an event's players into groups; the base version puts everyone into one group.
 */
using System.Collections.Generic;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Operations;

namespace Heroes.Common.Balance.GameEvents
{
	/// <summary>
	/// bucket group selector
	/// </summary>
	public class GroupSelector
	{
		protected GameEventData _gameEventData;

		public void Initialize(GameEventData data)
		{
			_gameEventData = data;
		}

		public virtual string GetPlayerGroup(IQuestExecutionContext context)
		{
			// The base selector gives no per-player group.
			return null;
		}

		public virtual List<GameEventGroup> GetGroups()
		{
			// The single group gets the event's own reward lists by reference, not copies.
			// Initialize must run first.
			return new List<GameEventGroup> { new GameEventGroup { RewardsByPlace = _gameEventData.RewardsByPlace, RewardsByScore = _gameEventData.RewardsByScore } };
		}
	}
}

/*
 * Quest context backed by one player profile and one events processor. GetCustomData returns the
 * profile when asked for typeof(PrivateProfile) and null for any other argument, and clan
 * membership is a flag that the caller sets.
 */
using System;
using Heroes.Common.Balance.Quests;

namespace Heroes.Common.Game
{
	public class QuestExecutionContext : IQuestExecutionContext
	{
		private PrivateProfile _userProfile;
		private IQuestEventsProcessor _eventProcessor;
		private bool _isJoinedToClan;

		public QuestExecutionContext(PrivateProfile userProfile, IQuestEventsProcessor eventProcessor)
		{
			_userProfile = userProfile;
			_eventProcessor = eventProcessor;
		}

		public void SetIsJoinedToClan(bool joined)
		{
			_isJoinedToClan = joined;
		}

		public QuestStateManager GetQuestStateManager()
		{
			return _userProfile.QuestStateManager;
		}

		public IQuestEventsProcessor GetEventsProcessor()
		{
			return _eventProcessor;
		}

		public object GetCustomData(object arg)
		{
			if (arg is Type && (Type)arg == typeof(PrivateProfile))
			{
				return _userProfile;
			}
			return null;
		}

		public bool IsJoinedToClan()
		{
			return _isJoinedToClan;
		}
	}
}

using log4net;

namespace Heroes.Common.Balance.Quests
{
	/// <summary>
	/// quest balance data object
	/// </summary>
	public class QuestBalance : GenericBalanceHolder<Quest>
	{
		public static readonly ILog log = LogManager.GetLogger(typeof(QuestBalance));

		/// <summary>
		/// Every quest is initialized with the context before the first Process pass.
		/// </summary>
		public void InitializeStates(IQuestExecutionContext context)
		{
			foreach (var quest in Data)
			{
				quest.Initialize(context);
			}
			Process(context);
		}

		public void Process(IQuestExecutionContext context)
		{
			string lastChangedEdid = "";
			// Passes repeat until no quest reports a change, since one quest changing can let
			// another close or activate. Capped at 1000 passes. lastChangedEdid keeps the Edid of the last
			// quest that changed, for the error log.
			for (int i = 0; i < 1000; ++i)
			{
				bool anyChanged = false;
				foreach (var quest in Data)
				{
					if (quest.Process(context))
					{
						lastChangedEdid = quest.GetEdid();
						anyChanged = true;
					}
				}

				//closed some quest - try again to close or activate other quests
				if (!anyChanged)
					return;
			}

			log.Error(string.Format("too much quest processing iterations, may be dead loop? check quest: {0}", lastChangedEdid));
		}
	}
}

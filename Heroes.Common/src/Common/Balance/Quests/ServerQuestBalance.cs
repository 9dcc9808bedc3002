/*
 * Holds all quests and runs them against a player's context. InitializeStates initializes every
 * quest's logic and then runs one Process pass. Each pass advances each quest at most one state,
 * in list order.
 */
using Heroes.Common.Game;

namespace Heroes.Common.Balance.Quests
{
    public class ServerQuestBalance : GenericBalanceHolder<Quest>
    {
        public void InitializeStates(IQuestExecutionContext context)
        {
            foreach (var quest in this.Data)
            {
                quest.Initialize(context);
            }

            this.Process(context);
        }

        public void Process(IQuestExecutionContext context)
        {
            foreach (Quest quest in this.Data)
            {
                quest.Process(context);
            }
        }
    }
}

/*
 * Holds when the quest named by the JSON "questEdid" exists and has reached Finished or Closed, so
 * it stays true after that quest closes; an unknown edid gives false.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Balance.Quests
{
    public class QuestFinished : QuestCondition
    {
        [JsonProperty("questEdid")]
        private string _questEdid;

        public override bool Execute(IQuestExecutionContext context)
        {
            var quest = Balance.QuestBalance.GetData(_questEdid);
            if (quest != null)
            {
                QuestState state = quest.GetState(context);
                if (state == QuestState.Finished || state == QuestState.Closed)
                {
                    return true;
                }
            }

            return false;
        }
    }
}

/*
 * Holds only when the quest named by the JSON "questEdid" exists in the quest balance and is
 * Closed; an unknown edid gives false.
 */
using Newtonsoft.Json;

namespace Heroes.Common.Balance.Quests
{
    public class QuestClosed : QuestCondition
    {
        [JsonProperty("questEdid")]
        private string _questEdid;

        public override bool Execute(IQuestExecutionContext context)
        {
            var quest = Balance.QuestBalance.GetData(_questEdid);
            if (quest != null && quest.GetState(context) == QuestState.Closed)
            {
                return true;
            }

            return false;
        }
    }
}

/*
 * Quest condition that looks up the quest by QuestEdid, activates it in the given context and
 * always reports success.
 */
using Heroes.Common.Balance.Quests;
using Newtonsoft.Json;

namespace Heroes.Common.Game.QuestConditions
{
	public class ActivateQuest : QuestCondition
	{
		[JsonProperty("questEdid")]
		public string QuestEdid { get; set; }

		public override bool Execute(IQuestExecutionContext context)
		{
			Balance.Balance.QuestBalance.GetData(QuestEdid).Activate(context);
			return true;
		}
	}
}

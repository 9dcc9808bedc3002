using Heroes.Common.Balance.Quests;
using Newtonsoft.Json;

namespace Heroes.Common.Game.QuestConditions
{
	public class GiveItems : QuestCondition
	{
		[JsonProperty("items")]
		public ItemStorage Items { get; set; }

		/// <summary>
		/// Adds Items to the profile under the quest cause "qst" and always reports success; meant
		/// for QuestLogic.OnClosed, which runs once the quest closes.
		/// </summary>
		public override bool Execute(IQuestExecutionContext context)
		{
			if (Items != null)
			{
				var privateProfile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
				privateProfile.Add("qst", Items);
			}
			return true;
		}
	}
}

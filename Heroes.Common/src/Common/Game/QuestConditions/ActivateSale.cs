/*
 * Quest condition that starts a timed sale on the player's shop entry named by SaleEdid; it
 * reports success even when no such entry exists.
 */
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Game.QuestConditions
{
	public class ActivateSale : QuestCondition
	{
		[JsonProperty("saleEdid")]
		public string SaleEdid { get; set; }

		public override bool Execute(IQuestExecutionContext context)
		{
			var data = Balance.Balance.ShopBalance.GetData(SaleEdid);
			if (data != null)
			{
				var privateProfile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
				privateProfile.ShopItems.AddOrUpdate(data.GetId(),
					value =>
					{
						// A sale starts only for an item with no committed purchases and a start
						// time still at zero. The window runs from the current think time for the
						// configured SaleDuration, and the item is due to show at once.
						if (value.CommitedPurchases == 0)
						{
							if (value.SaleStartTime.Seconds == 0)
							{
								value.SaleStartTime = privateProfile.CurrentThinkTime;
								value.SaleEndTime = value.SaleStartTime + data.SaleSettings.SaleDuration.ToNetTime();
								value.NextShowTime = value.SaleStartTime;
							}
						}
						return value;
					});
			}
			return true;
		}
	}
}

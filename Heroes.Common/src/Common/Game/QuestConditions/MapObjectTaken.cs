using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;

namespace Heroes.Common.Game.QuestConditions
{
	/// <summary>
	/// Met while the player owns Count map objects of MapObjectType. The objects are counted on
	/// the map, so objects taken before the quest became active count too.
	/// </summary>
	public class MapObjectTaken : ConditionWithProgress
	{
		[JsonProperty("mapObjectType")]
		public string MapObjectType { get; set; }

		/// <summary>
		/// Objects of the type whose OwnerComponent says they are the player's.
		/// </summary>
		public override int GetCurrentValue(IQuestExecutionContext context)
		{
			var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
			int count = 0;
			foreach (var netObj in profile.MapManager.NetManagerIndex.NetObjects)
			{
				var typeLevel = netObj.GetComponent<TypeLevelComponent>();
				var owner = netObj.GetComponent<OwnerComponent>();
				if (typeLevel != null && owner != null && owner.IsMine && typeLevel.BalanceData.Type == MapObjectType)
				{
					count++;
				}
			}
			return count;
		}
	}
}

using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;

namespace Heroes.Common.Game.QuestConditions
{
	/// <summary>
	/// Met once one of the player's map objects of MapObjectType has reached level Count. The
	/// level is read from the map, so an upgrade made before the quest became active counts too.
	/// </summary>
	public class MapObjectUpgraded : ConditionWithProgress
	{
		[JsonProperty("mapObjectType")]
		public string MapObjectType { get; set; }

		/// <summary>
		/// Highest level among the objects of the type, or 0 when there are none. An object with
		/// an OwnerComponent counts only while it is the player's.
		/// </summary>
		public override int GetCurrentValue(IQuestExecutionContext context)
		{
			var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
			int level = 0;
			foreach (var netObj in profile.MapManager.NetManagerIndex.NetObjects)
			{
				var typeLevel = netObj.GetComponent<TypeLevelComponent>();
				var owner = netObj.GetComponent<OwnerComponent>();
				if (typeLevel != null && (owner == null || owner.IsMine) && typeLevel.BalanceData.Type == MapObjectType)
				{
					level = System.Math.Max(level, typeLevel.BalanceData.Level);
				}
			}
			return level;
		}
	}
}

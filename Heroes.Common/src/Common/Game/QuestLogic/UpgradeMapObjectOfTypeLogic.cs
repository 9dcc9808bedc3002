/*
 * Quest logic for upgrading map objects of one type, taken from the quest edid, with a per-quest
 * StateData that holds the target level. The quest can activate while the player's highest level
 * of that type is below the maximum that the home town's level allows, and it can finish once that
 * level reaches the target. Closing the quest raises the target by one, so the same quest repeats
 * for the next level. The reward and the title text are read from the balance data at the target
 * level.
 */
using System;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Map;
using Newtonsoft.Json;

namespace Heroes.Common.Game.QuestLogic
{
	public class UpgradeMapObjectOfTypeLogic : Balance.Quests.QuestLogic
	{
		private string MapObjectType
		{
			get
			{
				// Everything after the first underscore: an edid "a_b_c" yields "b_c".
				return Quest.GetEdid().Substring(Quest.GetEdid().IndexOf("_") + 1);
			}
		}

		private string Prefix
		{
			get
			{
				// The text before the first underscore: "a_b_c" yields "a".
				return Quest.GetEdid().Split(new [] { '_' })[0];
			}
		}

		private class StateData
		{
			[JsonProperty("level")]
			public int Level { get; set; }

			/// <summary>
			/// A fresh state targets level 1.
			/// </summary>
			public StateData()
			{
				Level = 1;
			}
		}

		[JsonProperty("rewardPercent")]
		private int _rewardPercent;

		/// <summary>
		/// Scans every networked map object and returns the highest level among objects of
		/// MapObjectType, or 0 when there are none.
		/// </summary>
		public int GetCurrentValue(IQuestExecutionContext context)
		{
			var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
			int level = 0;
			foreach (var netObj in profile.MapManager.NetManagerIndex.NetObjects)
			{
				var typeLevel = netObj.GetComponent<TypeLevelComponent>();
				if (typeLevel != null && typeLevel.BalanceData.Type == MapObjectType)
				{
					level = Math.Max(level, typeLevel.BalanceData.Level);
				}
			}
			return level;
		}

		public override void Initialize(IQuestExecutionContext context)
		{
			base.Initialize(context);
		}

		public override bool CanReactivate(IQuestExecutionContext context)
		{
			return CanActivate(context);
		}

		public override bool CanActivate(IQuestExecutionContext context)
		{
			bool canActivate = false;
			var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
			// The cap comes from the balance for the home town's current level. If it allows level
			// 5 and the best object owned is level 4, activation is allowed.
			MapObjectData mapData = Balance.Balance.MapObjectsCommonBalance.GetMaxAvailableLevel(
				MapObjectType, profile.MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level);
			int maxSize = mapData.Level;
			if (GetCurrentValue(context) < maxSize)
			{
				canActivate = true;
			}
			return canActivate && base.CanActivate(context);
		}

		public override bool CanFinish(IQuestExecutionContext context)
		{
			bool canFinish = false;
			var stateData = context.GetQuestStateManager().GetStateData<StateData>(Quest.GetId());
			int size = GetCurrentValue(context);
			// When the target level's data has a battle sequence, the built level counts one
			// lower. With a target of 3 and an object at level 3, size becomes 2 and the quest
			// cannot finish yet.
			if (Balance.Balance.MapObjectsCommonBalance.GetData(MapObjectType, stateData.Level).BattleSequence != null)
			{
				size--;
			}
			if (size >= stateData.Level)
			{
				canFinish = true;
			}
			return canFinish && base.CanFinish(context);
		}

		public override void ProcessStateChange(IQuestExecutionContext context, QuestState newState)
		{
			base.ProcessStateChange(context, newState);
			// Only closing advances the target level.
			if (newState == QuestState.Closed)
			{
				NextLevel(context);
			}
		}

		private void NextLevel(IQuestExecutionContext context)
		{
			var stateData = context.GetQuestStateManager().GetStateData<StateData>(Quest.GetId());
			stateData.Level++;
		}

		public override ItemStorage GetReward(IQuestExecutionContext context)
		{
			var stateData = context.GetQuestStateManager().GetStateData<StateData>(Quest.GetId());
			var values = Balance.Balance.MapObjectsCommonBalance.GetData(MapObjectType, stateData.Level);
			var reward = new ItemStorage();
			// With an upgrade price, that price is added with _rewardPercent and 100. Otherwise
			// the base Reward is added with 100 + _rewardPercent * level and 100, so 10 at level 3
			// gives 130.
			if (values.UpgradePrice != null)
			{
				reward.Add(values.UpgradePrice, _rewardPercent, 100);
			}
			else
			{
				reward.Add(Reward, 100 + _rewardPercent * stateData.Level, 100);
			}
			return reward;
		}

		public override string GetTitleText(IQuestExecutionContext context, Localization localization)
		{
			var stateData = context.GetQuestStateManager().GetStateData<StateData>(Quest.GetId());
			var values = Balance.Balance.MapObjectsCommonBalance.GetData(MapObjectType, stateData.Level);
			string questText = "quest_build_map_object";
			// Levels that carry a battle sequence use the battle title key instead of the build
			// key; both fill %name% and %level%.
			if (values.BattleSequence != null)
			{
				questText = "quest_finish_battle";
			}

			return localization.GetTextForce(questText)
				.Replace("%name%", localization.GetTextForce("map_object_" + MapObjectType))
				.Replace("%level%", stateData.Level.ToString());
		}

		public override string GetDescriptionText(IQuestExecutionContext context, Localization localization)
		{
			return string.Empty;
		}
	}
}

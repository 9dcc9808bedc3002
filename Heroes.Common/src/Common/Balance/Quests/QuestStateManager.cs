using System.Collections.Generic;
using Heroes.Common.Game;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Heroes.Common.Balance.Quests
{
	/// <summary>
	/// Quest simple API
	/// </summary>
	public class QuestStateManager
	{
		/// <summary>
		/// quest dictionary
		/// </summary>
		[JsonProperty("questData")]
		private MyDict _questData = new MyDict();

		/// <summary>
		/// JsonArray makes this dictionary serialize as an array of key/value pairs instead of a
		/// JSON object.
		/// </summary>
		[JsonArray]
		private class MyDict : Dictionary<int, QuestData> { } //questId-obj

		/// <summary>
		/// state data for single quest
		/// </summary>
		public class QuestData
		{
			/// <summary>
			/// current state
			/// </summary>
			[JsonProperty("state")]
			public QuestState State;
			/// <summary>
			/// quest custom data object, this object saved to database
			/// </summary>
			[JsonProperty("object")]
			public object Obj;

			[JsonProperty("goalScaler")]
			public decimal GoalScaler;
			/// <summary>
			/// reward items for passed quest
			/// </summary>
			[JsonProperty("reward")]
			public ItemStorage Reward;

			/// <summary>
			/// dynamic quest value, used in Do Quests
			/// </summary>
			[JsonProperty("currentValue")]
			public int CurrentValue;

			/// <summary>
			/// state data of inner conditions of the quest
			/// </summary>
			[JsonProperty("questData")]
			public MyConditionDict Conditions;

			[JsonArray]
			public class MyConditionDict : Dictionary<int, object> { } //condId-obj
		}

		/// <summary>
		/// default constructor
		/// </summary>
		public QuestStateManager()
		{
		}

		/// <summary>
		/// get quest state for quest id
		/// </summary>
		/// <param name="questId"></param>
		/// <returns></returns>
		public QuestState GetState(int questId)
		{
			QuestData data;
			if (_questData.TryGetValue(questId, out data))
			{
				return data.State;
			}
			// An unknown quest id reads as Undefined without creating an entry.
			return QuestState.Undefined;
		}


		/// <summary>
		/// Returns null for unknown ids. Unlike GetStateObjForce, it never adds an entry.
		/// </summary>
		public QuestData GetStateObj(int questId)
		{
			QuestData data;
			if (_questData.TryGetValue(questId, out data))
			{
				return data;
			}
			return null;
		}

		public QuestData GetStateObjForce(int questId)
		{
			QuestData data;
			if (!_questData.TryGetValue(questId, out data))
			{
				data = new QuestData();
				_questData[questId] = data;
			}
			return data;
		}

		/// <summary>
		/// set quest state
		/// </summary>
		/// <param name="questId"></param>
		/// <param name="state"></param>
		public void SetState(int questId, QuestState state)
		{
			QuestData data;
			if (!_questData.TryGetValue(questId, out data))
			{
				// Creates the entry on first use, so after SetState an entry always exists.
				data = new QuestData();
				_questData.Add(questId, data);
			}
			data.State = state;
		}

		/// <summary>
		/// Null removes the entry entirely, so the state then reads as Undefined.
		/// </summary>
		public void SetStateObj(int questId, QuestData state)
		{
			if (state != null)
			{
				_questData[questId] = state;
			}
			else
			{
				_questData.Remove(questId);
			}
		}

		/// <summary>
		/// get quest custom object data
		/// if no data objected for this quest found then create new and save it as quest data
		/// </summary>
		/// <typeparam name="TData"></typeparam>
		/// <param name="questId">quest id</param>
		/// <returns>quest custom object data</returns>
		public TData GetStateData<TData>(int questId)
			where TData : class, new()
		{
			QuestData data;
			if (!_questData.TryGetValue(questId, out data))
			{
				data = new QuestData();
				_questData.Add(questId, data);
			}

			if (data.Obj == null)
			{
				// The new object is stored, so later calls return the same instance and changes to
				// it persist. If an Obj of another type is already stored, the cast throws.
				data.Obj = new TData();
			}

			return (TData)data.Obj;
		}

		/// <summary>
		/// get quest condition custom object data
		/// if no data objected for this condition found then create new and save it as quest condition data
		/// </summary>
		/// <typeparam name="TData"></typeparam>
		/// <param name="questId"></param>
		/// <param name="conditionId"></param>
		/// <returns></returns>
		public TData GetConditionStateData<TData>(int questId, int conditionId)
			where TData : class, new()
		{
			QuestData data;
			if (!_questData.TryGetValue(questId, out data))
			{
				data = new QuestData();
				_questData.Add(questId, data);
			}

			if (data.Conditions == null)
			{
				// Created only on first use, so this stays null for quests whose conditions never
				// asked for state.
				data.Conditions = new QuestData.MyConditionDict();
			}

			object obj;
			if (!data.Conditions.TryGetValue(conditionId, out obj))
			{
				// Keyed by condition id, which is why GiveId keeps ids unique within a quest.
				obj = new TData();
				data.Conditions.Add(conditionId, obj);
			}

			return (TData)obj;
		}
	}
}

/*
 * Keeps the player's daily quest slots, their serialized history and the free-skip refresh time,
 * tied to a PrivateProfile whose QuestStateManager holds the state of each slot's quest.
 * Initialize must run before OnSlotClosed or ApplyChanges, because it stores the profile both of
 * them use and pads the slot list. OnSlotClosed clears a slot's quest state and starts the
 * cooldown for its rarity. ApplyChanges overwrites slots from an update event, stores the quest
 * states it carries and logs newly active quests to statistics.
 */
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;

namespace Heroes.Common.Game
{
	public class DailyQuestManager
	{
		/// <summary>
		/// Not serialized; only Initialize sets it.
		/// </summary>
		private PrivateProfile _privateProfile;

		[JsonProperty("slots")]
		private List<DailyQuestSlot> _slots;

		[JsonProperty("freeSkipNextRefreshTime")]
		public NetworkFramework.Time FreeSkipNextRefreshTime { get; set; }

		[JsonProperty("history")]
		public List<string> History { get; set; }

		public List<DailyQuestSlot> Slots
		{
			get { return _slots; }
		}

		public void Initialize(PrivateProfile privateProfile)
		{
			_privateProfile = privateProfile;
			if (History == null)
			{
				History = new List<string>();
			}

			// Pads the list to three slots without trimming it. A deserialized list of one slot
			// gets two empty slots appended, and a longer list is left as it is.
			int slotsCount = 3;
			if (_slots == null)
			{
				_slots = new List<DailyQuestSlot>(slotsCount);
			}
			for (int i = 0; i < slotsCount; i++)
			{
				while (i >= _slots.Count)
				{
					_slots.Add(new DailyQuestSlot());
				}
			}
		}

		public void OnSlotClosed(int slotId)
		{
			var slot = _slots[slotId];
			_privateProfile.QuestStateManager.SetStateObj(slot.QuestId, null);

			// reset timer time
			slot.NextGenTime = _privateProfile.CurrentThinkTime + Balance.Balance.CommonBalance.DailyQuestBalance.Rarities[slot.Rarity].CooldownAfterComplete.ToNetTime();
			slot.QuestId = 0;
		}

		public void ApplyChanges(IQuestExecutionContext questExecutionContext, UpdateDailyQuestsEvent updateEvent)
		{
			foreach (var slotData in updateEvent.DailyQuestSlots)
			{
				// Slot ids from the event index straight into the padded list, and the event's
				// quest state is stored even when it is null.
				_slots[slotData.SlotId] = slotData.Slot;
				_privateProfile.QuestStateManager.SetStateObj(slotData.Slot.QuestId, slotData.QuestState);
				if (slotData.QuestState != null && slotData.QuestState.State == QuestState.Active)
				{
					var questData = Balance.Balance.QuestBalance.GetData(slotData.Slot.QuestId);
					if (questData != null)
					{
						questData.LogNewStateToStatistics(questExecutionContext, QuestState.Active);
					}
				}
			}
		}

		public class DailyQuestSlot
		{
			[JsonProperty("nextGenTime")]
			public NetworkFramework.Time NextGenTime { get; set; }

			[JsonProperty("questId")]
			public int QuestId { get; set; }

			[JsonProperty("rarity")]
			public int Rarity { get; set; }
		}
	}
}

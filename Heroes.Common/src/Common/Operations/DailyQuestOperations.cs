/*
 * Covers daily quests: a request to skip the active quest in a slot, and an event carrying updated
 * slot and quest data. A skip is free once per refresh period and otherwise costs the balance skip
 * price. Either way the quest is logged as skipped, its state object is cleared and its slot is
 * emptied.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game;
using Heroes.Common.Balance.Quests;

namespace Heroes.Common.Operations
{
    public class SkipDailyQuestRequest : IOperation
    {
        public int Code
        {
            get { return 150; }
        }

        [JsonProperty]
        public int SlotId { get; set; }

        public void ExecuteCommonLogic(IGameContext context)
        {
            Game.DailyQuestManager.DailyQuestSlot slot = context.GetPrivateProfile().DailyQuestManager.Slots[SlotId];
            // Quest id 0 marks an empty slot, so it fails here together with any quest whose state
            // is not Active.
            if(slot.QuestId == 0 || context.GetPrivateProfile().QuestStateManager.GetState(slot.QuestId) != QuestState.Active)
            {
                throw new Exception("can't skip not active quest");
            }
            // A refresh time still in the future means the free skip is used up, so the player
            // pays. Otherwise the skip is free and the next free one moves a full period ahead of
            // now.
            if (context.GetPrivateProfile().DailyQuestManager.FreeSkipNextRefreshTime > context.GetPrivateProfile().CurrentThinkTime)
            {
                if (!context.GetPrivateProfile().Spend("dqs", Balance.Balance.CommonBalance.DailyQuestBalance.SkipPrice))
                {
                    throw new Exception("not enough resources to skip daily quest");
                }
            }
            else
            {
                context.GetPrivateProfile().DailyQuestManager.FreeSkipNextRefreshTime = context.GetPrivateProfile().CurrentThinkTime + Balance.Balance.CommonBalance.DailyQuestBalance.FreeSkipRefreshPeriod.ToNetTime();
            }
            // This is logged while slot.QuestId still holds the quest, since the next two lines
            // clear it.
            Balance.Balance.QuestBalance.GetData(slot.QuestId).LogNewStateToStatistics(context.GetQuestExecutionContext(), QuestState.Skipped);
            context.GetPrivateProfile().QuestStateManager.SetStateObj(slot.QuestId, null);
            slot.QuestId = 0;
        }
    }

    public class UpdateDailyQuestsEvent : IOperation
    {
        public int Code
        {
            get { return 151; }
        }

        [JsonProperty]
        public List<SlotData> DailyQuestSlots { get; set; }

        [JsonProperty]
        public uint TaskId { get; set; }

        public class SlotData
        {
            [JsonProperty]
            public int SlotId { get; set; }

            [JsonProperty]
            public Game.DailyQuestManager.DailyQuestSlot Slot { get; set; }

            [JsonProperty]
            public QuestStateManager.QuestData QuestState { get; set; }
        }
    }
}

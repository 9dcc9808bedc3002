/*
 * A quest balance entry loaded from JSON that holds its logic, tag and optional daily settings and
 * drives the quest's state machine. Process reads the current state from the context's quest state
 * manager, asks the logic whether to activate, finish, close or reactivate, and moves at most one
 * step per call. Every change goes through SetState, which logs statistics, stores the state,
 * tells the logic and raises the events processor callback. When the finish reward is a shop item,
 * the quest grants it as a free purchase and stays Finished until that purchase is used.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Heroes.Common.Game;
using Heroes.Common.Game.QuestConditions;
using Heroes.Common;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Balance.Quests
{
    public class Quest : IGenericBalanceData
    {
        [JsonProperty("edid")]
        private string _edid;

        [JsonProperty("id")]
        private int _id;

        [JsonProperty("logic")]
        public QuestLogic Logic { get; set; }

        [JsonProperty("tag")]
        public QuestTag Tag { get; set; }

        [JsonProperty("googlePlayId")]
        public string GooglePlayId { get; set; }

        [JsonProperty("dailyQuestData")]
        public DailyQuestData DailyQuestData { get; set; }

        [JsonProperty("disabled")]
        public bool Disabled { get; set; }

        /// <summary>
        /// Achievements carry their level after the last underscore of the edid, and the sibling is
        /// found by replacing that number, e.g. "raid_3" with diff -1 looks up "raid_2". It returns
        /// null for other tags, for an edid without an underscore and for a non-numeric suffix.
        /// </summary>
        public Quest GetSiblingLevel(int diff)
        {
            if (Tag != QuestTag.Achievement) return null;

            int delimeter = GetEdid().LastIndexOf('_');
            if (delimeter != -1)
            {
                int level = 0;
                if (int.TryParse(GetEdid().Substring(delimeter + 1), out level) == true)
                {
                    return Balance.QuestBalance.GetData(GetEdid().Substring(0, delimeter + 1) + (level + diff).ToString());
                }
            }

            return null;
        }

        public QuestState GetState(IQuestExecutionContext context)
        {
            return context.GetQuestStateManager().GetState(this.GetId());
        }

        public void Initialize(IQuestExecutionContext context)
        {
            Logic.Initialize(context);
        }

        /// <summary>
        /// Returns true only when the state changed. One call makes at most one transition, so
        /// going from NotActive to Closed takes several calls.
        /// </summary>
        public bool Process(IQuestExecutionContext context)
        {
            QuestState state = this.GetState(context);
            QuestState resultState = state;
            switch (state)
            {
                case QuestState.Undefined:
                case QuestState.NotActive:
                    if (this.Tag != QuestTag.Daily) // daily quests can't be activated via server balance.
                    {
                        resultState = Logic.CanActivate(context) ? QuestState.Active : QuestState.NotActive;
                    }

                    break;
                case QuestState.Active:
                    if (Logic.CanFinish(context))
                    {
                        resultState = QuestState.Finished;

                        // The free purchase is granted at the moment of finishing; the Finished
                        // branch then waits for it to be used.
                        if (string.IsNullOrEmpty(Logic.RewardIAPEdid) == false)
                        {
                            PrivateProfile privateProfile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
                            ShopData data = Balance.ShopBalance.GetData(Logic.RewardIAPEdid);
                            privateProfile.ShopItems.AddOrUpdate(data.GetId(), shopItemState =>
                                {
                                    ++shopItemState.FreePurchases;
                                    return shopItemState;
                                });
                        }
                    }

                    break;
                case QuestState.Finished:
                    // if quest gives IAP to user - verify that it is received and then
                    // close quest.
                    if (string.IsNullOrEmpty(Logic.RewardIAPEdid) == false)
                    {
                        PrivateProfile privateProfile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;

                        ShopData data = Balance.ShopBalance.GetData(Logic.RewardIAPEdid);
                        ShopItemState shopItemState;
                        // Closes once the shop item has no entry or its free purchases are back to
                        // 0.
                        if (privateProfile.ShopItems.TryGetValue(data.GetId(), out shopItemState) == false || shopItemState.FreePurchases == 0)
                        {
                            resultState = QuestState.Closed;
                        }
                    }
                    else if (Logic.IsAutoClose(context))
                    {
                        // Without an IAP reward, an auto-closing quest closes when it has no close
                        // condition or when that condition holds.
                        if (Logic.CloseCondition == null || Logic.CloseCondition.Execute(context) == true)
                        {
                            resultState = QuestState.Closed;
                        }
                    }
                    break;
                case QuestState.Closed:
                    // A closed quest returns straight to Active and skips NotActive.
                    if (Logic.CanReactivate(context))
                    {
                        resultState = QuestState.Active;
                    }
                    break;
            }

            if (resultState != state)
            {
                SetState(context, resultState);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Explicit activation, the only path in this file by which a daily quest leaves NotActive.
        /// It does nothing in any other state, including Undefined.
        /// </summary>
        public void Activate(IQuestExecutionContext context)
        {
            if (GetState(context) == QuestState.NotActive)
            {
                SetState(context, QuestState.Active);
            }
        }

        /// <summary>
        /// Does nothing unless the quest is Finished.
        /// </summary>
        public void Close(IQuestExecutionContext context)
        {
            if (GetState(context) == QuestState.Finished)
            {
                SetState(context, QuestState.Closed);
            }
        }

        /// <summary>
        /// Writes a "qst" record with the quest id, a one-letter type code and a one-letter state
        /// code; tags or states not listed in the switches add no code. For daily quests it also
        /// records the rarity of the daily slot that holds this quest, if there is one.
        /// </summary>
        public void LogNewStateToStatistics(IQuestExecutionContext context, QuestState newState)
        {
            StatisticsBuilder statistics = new StatisticsBuilder("qst").Append("itm", this.GetId());
            switch (this.Tag)
            {
                case QuestTag.Default:
                    statistics.Append("qt", "q");
                    break;
                case QuestTag.Achievement:
                    statistics.Append("qt", "a");
                    break;
                case QuestTag.System:
                    statistics.Append("qt", "s");
                    break;
                case QuestTag.Daily:
                    statistics.Append("qt", "d");
                    break;
            }

            switch (newState)
            {
                case QuestState.Active:
                    statistics.Append("qs", "a");
                    break;
                case QuestState.Finished:
                    statistics.Append("qs", "f");
                    break;
                case QuestState.Closed:
                    statistics.Append("qs", "c");
                    break;
                case QuestState.Skipped:
                    statistics.Append("qs", "s");
                    break;
            }

            PrivateProfile privateProfile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
            if (this.Tag == QuestTag.Daily)
            {
                Game.DailyQuestManager.DailyQuestSlot dailySlot = privateProfile.DailyQuestManager.Slots.Find(x => { return x.QuestId == this.GetId(); });
                if (dailySlot != null)
                {
                    statistics.Append("dr", dailySlot.Rarity);
                }
            }

            privateProfile.LogStatistics(statistics, false);
        }

        /// <summary>
        /// Statistics are written only for a real change into Active, Finished or Closed. The state
        /// is still stored, and the logic and events processor are still notified, even when the
        /// state is unchanged. The old state is read before storing so that the event receives both
        /// states.
        /// </summary>
        private void SetState(IQuestExecutionContext context, QuestState newState)
        {
            QuestState oldState = GetState(context);

            if (oldState != newState)
            {
                if (newState == QuestState.Finished || newState == QuestState.Active || newState == QuestState.Closed)
                {
                    LogNewStateToStatistics(context, newState);
                }
            }

            context.GetQuestStateManager().SetState(this.GetId(), newState);

            Logic.ProcessStateChange(context, newState);
            if (context.GetEventsProcessor() != null)
            {
                context.GetEventsProcessor().OnQuestStateChanged(this, oldState, newState);
            }
        }

        public string GetEdid()
        {
            return _edid;
        }

        public int GetId()
        {
            return _id;
        }

        public void SetId(int id)
        {
            _id = id;
        }

        public void SetEdid(string edid)
        {
            _edid = edid;
        }

        /// <summary>
        /// Builds a sample achievement with a reward of 10 premium currency on close and a batch of
        /// four conditions as its finish condition. It calls the deserialization hook itself so the
        /// logic is set up the same way as after loading.
        /// </summary>
        public void FillSampleData()
        {
            _edid = "test";

            Logic = new QuestLogic();
            GiveItems giveItems = new GiveItems();
            giveItems.Items = new ItemStorage();
            giveItems.Items.Add(CurrencyItem.Premium, 10);
            Logic.OnClosed = giveItems;

            ConditionBatch batch = new ConditionBatch();
            batch.Conditions.Add(new SuccessfulRaidCount());
            batch.Conditions.Add(new MapObjectTaken());
            batch.Conditions.Add(new MapObjectUpgraded());
            batch.Conditions.Add(new QuestFinished());
            Logic.FinishCondition = batch;
            this.OnDeserializedMethod(default(StreamingContext));

            this.Tag = QuestTag.Achievement;
        }

        /// <summary>
        /// Json.NET calls this after filling the fields, which hands this quest to its logic.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            Logic.Initialize(this);
        }
    }
}

/*
 * Base for conditions that count toward a target. The target comes from the JSON "count" and can
 * be scaled per quest. The current value is stored in the quest state manager under the owning
 * quest's id, not in the condition. Execute, the progress text and the progress fraction all
 * compare that stored value with the scaled target.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Balance.Quests
{
    public abstract class ConditionWithProgress : QuestCondition
    {
        [JsonProperty("count")]
        private int _count;

        public int Count { get { return _count; } }

        /// <summary>
        /// A GoalScaler of 0 means unscaled; otherwise the product is truncated, e.g. count 10 with
        /// scaler 1.5 gives 15, and with scaler 0.25 gives 2.
        /// </summary>
        public int GetCount(IQuestExecutionContext context)
        {
            int count = _count;

            QuestStateManager.QuestData questData = context.GetQuestStateManager().GetStateObjForce(this.QuestLogic.Quest.GetId());
            if (questData != null && questData.GoalScaler != 0)
            {
                count = (int)(count * questData.GoalScaler);
            }

            return count;
        }

        public virtual int GetCurrentValue(IQuestExecutionContext context)
        {
            return context.GetQuestStateManager().GetStateObjForce(this.QuestLogic.Quest.GetId()).CurrentValue;
        }

        public virtual void AddCurrentValue(IQuestExecutionContext context, int value)
        {
            context.GetQuestStateManager().GetStateObjForce(this.QuestLogic.Quest.GetId()).CurrentValue += value;
        }

        public override bool Execute(IQuestExecutionContext context)
        {
            if (GetCurrentValue(context) >= GetCount(context))
            {
                return true;
            }

            return false;
        }

        public override void GetTextSubstitutes(IQuestExecutionContext context, Localization localization, Dictionary<string, string> substitutes)
        {
            substitutes["%count%"] = GetCount(context).ToString();
        }

        public override string GetProgressText(IQuestExecutionContext context, Localization localization)
        {
            return GetCurrentValue(context).ToString() + "/" + GetCount(context).ToString();
        }

        public override float GetProgressValue(IQuestExecutionContext context)
        {
            // When the scaled count is 0, the float division gives infinity or NaN rather than
            // throwing.
            return (float)GetCurrentValue(context) / GetCount(context);
        }
    }
}

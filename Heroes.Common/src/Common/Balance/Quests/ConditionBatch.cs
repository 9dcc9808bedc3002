/*
 * Groups several quest conditions into one that holds only when every child holds. It passes id
 * assignment, initialization and reset down to each child in list order. The children come from
 * the JSON "conditions" array. The batch reports no progress of its own: empty text and a value of
 * 0.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Heroes.Common.Balance.Quests
{
    public class ConditionBatch : QuestCondition
    {
        public List<QuestCondition> Conditions
        {
            get
            {
                return _conditions;
            }
        }

        /// <summary>
        /// The batch goes through the base step first, then each child uses the same lastId
        /// counter, so the batch is handled before its children and nested batches are handled
        /// depth-first.
        /// </summary>
        public override void GiveId(ref int lastId, HashSet<int> foundIds)
        {
            base.GiveId(ref lastId, foundIds);

            foreach (var condition in _conditions)
            {
                condition.GiveId(ref lastId, foundIds);
            }
        }

        public override void Init(QuestLogic questLogic)
        {
            base.Init(questLogic);

            foreach (var condition in _conditions)
            {
                condition.Init(questLogic);
            }
        }

        public override void Reset(IQuestExecutionContext context)
        {
            base.Reset(context);

            foreach (var condition in _conditions)
            {
                condition.Reset(context);
            }
        }

        /// <summary>
        /// Stops at the first child that fails, so later children are not evaluated; an empty list
        /// yields true.
        /// </summary>
        public override bool Execute(IQuestExecutionContext context)
        {
            foreach (var condition in _conditions)
            {
                if (condition.Execute(context) == false)
                {
                    return false;
                }
            }

            return true;
        }

        public override string GetProgressText(IQuestExecutionContext context, Localization localization)
        {
            return string.Empty;
        }

        public override float GetProgressValue(IQuestExecutionContext context)
        {
            return 0;
        }

        /// <summary>
        /// Starts as an empty list, so the loops above also work for a batch whose JSON has no
        /// conditions key.
        /// </summary>
        [JsonProperty("conditions")]
        private List<QuestCondition> _conditions = new List<QuestCondition>();
    }
}

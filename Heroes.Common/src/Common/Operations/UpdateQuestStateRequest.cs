/*
 * Request 40 carries a quest id and the quest state the client sets for it. The type has only data
 * and its code, with no Execute logic.
 */
using Heroes.Common.Game;
using Heroes.Common.Game.Battle.BattleType;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;

namespace Heroes.Common.Operations
{
    public class UpdateQuestStateRequest : IOperation
    {
        public int Code
        {
            get
            {
                return 40;
            }
        }

        [JsonProperty]
        public int Id { get; set; }
        [JsonProperty]
        public QuestState State { get; set; }        
    }
}

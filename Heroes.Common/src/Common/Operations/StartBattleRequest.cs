/*
 * Starts a battle at the requested level through the owned object's BattleSequenceComponent. The
 * results are forwarded to subscribers of BattleFinishedEvent, which are held in a WeakEvent
 * created on the first subscription.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Map;
using Heroes.Common.Balance;
using Heroes.Common.Game.QuestConditions;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Operations
{
    /// <summary>
    /// Starts battle with a given level and place target
    /// </summary>
    public class StartBattleRequest : ISharedOperation
    {
        private WeakEvent<BattleResults> _battleFinished;

        public int Code { get { return (int)OperationCode.StartBattle; } }

        [JsonProperty]
        public NetworkId Id { get; set; }
        [JsonProperty]
        public int Level { get; set; }

        public event WeakEvent<BattleResults>.EventDelegate BattleFinishedEvent
        {
            add
            {
                if (_battleFinished == null)
                {
                    _battleFinished = new WeakEvent<BattleResults>();
                }
                _battleFinished.Add(value);
            }
            remove {
                _battleFinished.Remove(value);
            }
        }

        public OperationResult Execute(IGameContext context)
        {
            // When the object has no BattleSequenceComponent, no battle starts, yet the result is
            // still Ok.
            var obj = MapOperationHelper.GetMineObject(context, Id).GetComponent<BattleSequenceComponent>();
            // should have ability to start battle
            if(obj != null)
                obj.StartBattle(context, Level, 
                    (BattleResults results) => 
                    {
                        // The field is read when the callback runs, so handlers added after
                        // Execute returns are still notified; with no subscriber the results are
                        // dropped.
                        if (_battleFinished != null)
                        {
                            _battleFinished.Raise(results);
                        }
                    }
                );
            return new OperationResult { Code = ErrorCode.Ok };
        }
    }
}

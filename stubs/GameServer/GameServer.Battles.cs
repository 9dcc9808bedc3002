// Game server stand-in: the battles, run by the project's own BattleSimulator.
using System;
using Heroes.Common.Operations;

namespace Heroes.GameServer
{
    public partial class GameServer
    {
        private bool AnswerBattle(Session session, Player player, OperationRequest request, object op, out object answer)
        {
            if (AnswerRaid(player, op, out answer) || AnswerOnline(player, op))
                return true;
            if (op is BattleCmdBase)
            {
                if (player.Battle == null)
                    throw new Exception("not in a battle");
                player.Battle.OnCommand(player, (BattleCmdBase)op);
                return true;
            }
            if (op is ApplyBattleResultsRequest)
            {
                if (player.Battle == null)
                    throw new Exception("not in a battle");
                player.Battle.ApplyResults(player);
                return true;
            }
            return false;
        }
    }
}

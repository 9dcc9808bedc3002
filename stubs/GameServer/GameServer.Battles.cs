// Game server stand-in: the battles, run by the project's own BattleSimulator.
using Heroes.Common.Operations;

namespace Heroes.GameServer
{
    public partial class GameServer
    {
        private bool AnswerBattle(Session session, Player player, OperationRequest request, object op, out object answer)
        {
            answer = null;
            return false;
        }
    }
}

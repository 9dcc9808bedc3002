// Game server stand-in: what the players share (clans, chat, ratings, gifts, daily quests, game
// events, gambling, purchases, profile links).
using Heroes.Common.Operations;

namespace Heroes.GameServer
{
    public partial class GameServer
    {
        private bool AnswerSocial(Session session, Player player, OperationRequest request, object op, out object answer)
        {
            answer = null;
            return false;
        }
    }
}

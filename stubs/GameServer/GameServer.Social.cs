// Game server stand-in: what the players share (clans, chat, ratings, gifts, daily quests, game
// events, gambling, purchases, profile links). The state is kept in memory and made from what the
// signed-in players did; the parts are in GameServer.Clans, .Ratings, .Quests and .Admin.
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Operations;

namespace Heroes.GameServer
{
    public partial class GameServer
    {
        private bool AnswerSocial(Session session, Player player, OperationRequest request, object op, out object answer)
        {
            answer = null;
            if (op is ApplyTaskRequest)
                player.ApplyTask(((ApplyTaskRequest)op).TaskId);
            else if (op is InAppPurchaseRequest)
                // No store issued the receipt: the purchase is refused and nothing is added.
                answer = new InAppPurchaseResponse { Result = InAppPurchaseResponse.State.Canceled };
            else if (op is LinkProfileRequest)
                answer = Link(player, (LinkProfileRequest)op);
            else if (op is UnlinkProfileRequest)
                Unlink(player, ((UnlinkProfileRequest)op).AuthServiceProvider);
            else
                return AnswerClan(player, op, out answer) || AnswerChat(player, op) || AnswerRating(player, op, out answer)
                    || AnswerQuests(player, op, out answer);
            return true;
        }

        /// <summary>
        /// After the answer went out: what the player is told of on entering the game (the clan,
        /// the game events, the tasks not acknowledged yet), new daily quests when due and the
        /// changed game event scores.
        /// </summary>
        private void AfterAnswer(Session session, object op)
        {
            Player player = session.Player;
            if (player == null || player.Session != session)
                return;
            // Signed in to a running battle without attaching: no profile went, nothing about it goes.
            if (op is EnterTheGameRequest && !((EnterTheGameRequest)op).AttachToBattle && player.Battle != null && !player.Battle.Finished)
                return;
            CountArenaScores();
            if (op is EnterTheGameRequest)
            {
                // A new connection: the client's chat rooms start empty.
                player.ChatRooms.Clear();
                SendClanData(player);
                session.SendEvent(new GameEventListEvent { Updated = CurrentGameEvents(player.Profile.CurrentThinkTime), ScoreData = Scores(player) });
                foreach (var task in player.Tasks.Values)
                    session.SendEvent(task);
            }
            if (op is UpdateQuestStateRequest)
                OnDailyQuestState(player, (UpdateQuestStateRequest)op);
            NewDailyQuests(player);
            if (player.GameEventScoresChanged)
            {
                player.GameEventScoresChanged = false;
                session.SendEvent(new GameEventListEvent { ScoreData = Scores(player) });
            }
        }
    }
}

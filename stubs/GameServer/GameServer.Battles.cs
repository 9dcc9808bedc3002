// Game server stand-in: the battles, run by the project's own BattleSimulator.
using System;
using Heroes.Common.Balance;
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
                // A paid withdrawal costs the server's copy what the client spent on its own.
                var withdraw = op as BattleCmdWithdrawBattle;
                var price = withdraw != null && withdraw.PaidPrice != null && !withdraw.PaidPrice.IsZero() ? Balance.CommonBalance.GetBattleWithdrawPrice(player.Profile) : null;
                if (price != null && !player.Profile.Items.IsEnough(price))
                    throw new Exception("not enough to withdraw");
                player.Battle.OnCommand(player, (BattleCmdBase)op);
                if (price != null)
                    player.Profile.Spend(string.Empty, price);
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

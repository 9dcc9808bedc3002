/*
 * Prepare checks that the gambling game is available to the player, charges for one play and then
 * adds one to the play counter. A play is free once the free refresh time has passed, and a free
 * play also sets the next refresh time one balance period after the current think time.
 */
using Heroes.Common.Game;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    public class PlayGamblingGameRequest : IOperation
    {
        public int Code { get { return 173; } }

        [JsonProperty]
        public int CardBalanceId { get; set; }

        public void Prepare(IGameContext context)
        {
            if (!Balance.Balance.GamblingGameBalance.IsGameAvailable(context.GetPrivateProfile()))
            {
                throw new System.Exception("gambling game is not available for player");
            }

            // While the refresh time is still ahead, the play price is spent; if Spend fails, the
            // exception is thrown before the play counter changes.
            if (context.GetPrivateProfile().FreeGamblingGameNextRefreshTime > context.GetPrivateProfile().CurrentThinkTime)
            {
                if (!context.GetPrivateProfile().Spend("gmb", Balance.Balance.GamblingGameBalance.GetPlayPrice(context.GetPrivateProfile())))
                {
                    throw new System.Exception("Not enough money to play");
                }
            }
            else
            {
                context.GetPrivateProfile().FreeGamblingGameNextRefreshTime = context.GetPrivateProfile().CurrentThinkTime + Balance.Balance.GamblingGameBalance.FreeGamblingGameRefreshPeriod.ToNetTime();
            }

            context.GetPrivateProfile().GamblingGamesPlayed += 1;
        }
    }
}

// Game server stand-in: a battle of two players against each other (online and training battles).
using Heroes.Common.Game.Battle;

namespace Heroes.GameServer
{
    public partial class ServerBattle
    {
        /// <summary>
        /// Both sides are human: no AI plays either, and each side's commands go to the other. The
        /// battle starts once both have loaded it.
        /// </summary>
        public void Start(Player attacker, BattlePlayer attackerSide, Player defender, BattlePlayer defenderSide)
        {
            foreach (Player player in new[] { attacker, defender })
            {
                _humans.Add(player);
                player.Battle = this;
            }
            Simulator.RegisterPlayer(attackerSide);
            Simulator.RegisterPlayer(defenderSide);
            Simulator.PriorityPlayer = attackerSide;
            Simulator.PrepareToStart(OnFinished);
        }
    }
}

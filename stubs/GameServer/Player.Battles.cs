// Game server stand-in: the battles a player's shared operations start on the server.
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Game.Map;

namespace Heroes.GameServer
{
    public partial class Player
    {
        public GameServer Server { get; set; }

        /// <summary>
        /// The battle the player is in, or the last one until its results are applied.
        /// </summary>
        public ServerBattle Battle { get; set; }

        /// <summary>
        /// The player's side of a battle, from the server's copy of the profile: the army, the
        /// hero, and the spells the player has unlocked.
        /// </summary>
        public BattlePlayer ToBattlePlayer(IArmy army)
        {
            return new BattlePlayer(Public.Id, Profile.VipStatusDeactivationTime > Profile.CurrentThinkTime.Seconds, Profile.Counters.LeagueLevel)
            {
                ExpMultiplier = ArmyHelper.ComputeExpMultiplier(Profile),
                OriginalArmy = (ArmySquad)army.GetArmyContainer().Clone(),
                Hero = Profile.Hero.Clone(),
                AvailableUnits = Profile.GetAvailableUnitsUpgrades().Values
                    .Where(u => u.Unlocked && u.UnitBalanceData.UnitType == UnitType.Spell)
                    .Select(u => new Unit(u.UnitBalanceData)).ToList(),
            };
        }

        /// <summary>
        /// The enemy found for a raid, until it is attacked or given up.
        /// </summary>
        public Raid FoundRaid { get; set; }

        public class Raid
        {
            public Player Enemy;
            public EnemyMapWrapper Map;
            public Heroes.Common.Operations.FindEnemyRaidResponse Response;
        }

        /// <summary>
        /// The raid on the enemy found: the enemy's fort army is played by the AI.
        /// </summary>
        public void StartBattle(IArmy playerArmy, BattleResultsDelegate onResults)
        {
            Raid raid = FoundRaid;
            FoundRaid = null;
            var defender = new BattlePlayer(raid.Enemy.Public.Id, false, raid.Enemy.Profile.Counters.LeagueLevel)
            {
                OriginalArmy = raid.Map.Army,
                Hero = raid.Enemy.Profile.Hero.Clone(),
                AvailableUnits = new System.Collections.Generic.List<Unit>(),
                GrabbableLoot = raid.Response.GrabbableLoot,
                RewardLoot = raid.Response.RewardLoot,
            };
            int level = Profile.EnemyRaidManager.GetNextComplexityLevel();
            var type = new RaidBattle(raid.Response, level, Profile.EnemyRaidManager.GetComplexityByLevel(level));
            new ServerBattle(Server, type).StartRaid(this, ToBattlePlayer(playerArmy), raid.Enemy, defender, onResults);
        }

        /// <summary>
        /// The point's army is played by the server's AI.
        /// </summary>
        public void StartPveBattle(int mapId, int battleId, IArmy playerArmy, ArmySquad enemyArmy, ItemStorage grabbableLoot, ItemStorage rewardLoot, int exp, BattleResultsDelegate onResults)
        {
            var enemy = new BattlePlayer(ServerBattle.AiPlayerId, false, 0)
            {
                OriginalArmy = enemyArmy,
                AvailableUnits = new System.Collections.Generic.List<Unit>(),
                GrabbableLoot = grabbableLoot,
                RewardLoot = rewardLoot,
            };
            new ServerBattle(Server, new PveBattle { MapId = mapId, BattleId = battleId }).Start(this, ToBattlePlayer(playerArmy), enemy, onResults);
        }
    }
}

// Game server stand-in: raids (finding, scouting and giving up an enemy) and the battle log.
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;

namespace Heroes.GameServer
{
    public partial class GameServer
    {
        private readonly List<KeyValuePair<BattleLogEntry, BattleLogData>> _battleLog = new List<KeyValuePair<BattleLogEntry, BattleLogData>>();

        private bool AnswerRaid(Player player, object op, out object answer)
        {
            answer = null;
            if (op is FindEnemyRaidRequest)
            {
                var find = (FindEnemyRaidRequest)op;
                find.Execute(player);
                BattleLogEntry revenged = find.RevengeId != 0 ? Revenge(player, find.RevengeId) : null;
                answer = FindEnemy(player, revenged != null ? revenged.Attacker.PlayerId : 0);
                if (revenged != null)
                    revenged.IsRevenged = true;
                // An enemy found: the next search is paid again, as the client counts.
                player.EnemyRaidSearchAttempts = 0;
                return true;
            }
            if (op is ScoutRequest)
            {
                if (player.FoundRaid == null)
                    throw new Exception("no enemy found");
                player.Profile.Spend("sct", Balance.CommonBalance.EnemySearchScoutPrice);
                player.FoundRaid.Response.IsScouted = true;
                answer = player.FoundRaid.Response;
                return true;
            }
            if (op is CancelEnemyRaidRequest)
            {
                ((CancelEnemyRaidRequest)op).Execute(player);
                player.FoundRaid = null;
                return true;
            }
            if (op is BattleLogListRequest)
            {
                var list = (BattleLogListRequest)op;
                answer = new BattleLogListResponse
                {
                    LogList = _battleLog.Select(pair => pair.Key).Where(entry => InList(entry, list.LogListType, player.Public.Id))
                        .Reverse().Skip(list.Offset).Take(list.Count).ToList()
                };
                return true;
            }
            if (op is BattleLogDataRequest)
            {
                var pair = _battleLog.Find(p => p.Key.Id == ((BattleLogDataRequest)op).BattleId);
                if (pair.Key == null)
                    throw new Exception("no such battle");
                answer = new BattleLogDataResponse { LogEntry = pair.Key, LogData = pair.Value };
                return true;
            }
            return false;
        }

        private static bool InList(BattleLogEntry entry, BattleLogListRequest.ListType type, long playerId)
        {
            bool online = entry.BattleType == Heroes.Common.Game.BattleType.Online || entry.BattleType == Heroes.Common.Game.BattleType.Training;
            switch (type)
            {
                case BattleLogListRequest.ListType.Online:
                    return online && (entry.Attacker.PlayerId == playerId || entry.Defender.PlayerId == playerId);
                case BattleLogListRequest.ListType.Defence:
                    return !online && entry.Defender.PlayerId == playerId;
                default:
                    return !online && entry.Attacker.PlayerId == playerId;
            }
        }

        /// <summary>
        /// The battle log entry of a raid on the player, not revenged yet: its attacker is raided
        /// back.
        /// </summary>
        private BattleLogEntry Revenge(Player player, long entryId)
        {
            var entry = _battleLog.Select(pair => pair.Key).FirstOrDefault(e => e.Id == entryId);
            if (entry == null || entry.IsRevenged || !InList(entry, BattleLogListRequest.ListType.Defence, player.Public.Id))
                throw new Exception("nothing to revenge");
            return entry;
        }

        /// <summary>
        /// Another player without a shield; with a revenge id, that player. When nobody fits, the
        /// stand-in keeps a new profile, made by the project's own code, to be raided.
        /// </summary>
        private FindEnemyRaidResponse FindEnemy(Player player, long revengeId)
        {
            Time now = player.Profile.CurrentThinkTime;
            Player enemy = revengeId != 0
                ? _players.Find(p => p.Public.Id == revengeId)
                : _players.Find(p => p != player && p.Session == null && p.Profile.ShieldDeactivationTime <= now.Seconds && p.Battle == null);
            if (enemy == null)
            {
                long id = _players.Count + 1;
                enemy = new Player(id, "Player " + id, now) { Server = this };
                _players.Add(enemy);
            }
            if (enemy.Profile.ShieldDeactivationTime > now.Seconds)
                throw new FindEnemyRaidRequest.PlayerHasShieldException();

            var map = new EnemyMapWrapper(enemy.Public, enemy.Profile);
            var common = Balance.CommonBalance;
            int power = player.Profile.EstimatePower(ArmyType.Raid).ComputeFinalValue();
            var response = new FindEnemyRaidResponse
            {
                GrabbableLoot = map.GrabbableLoot,
                RewardLoot = map.RewardLoot,
                RatingValueVariants = new RatingValueVariants(power, enemy.Profile.EstimatePower(ArmyType.Defence).ComputeFinalValue(),
                    power + common.RaidEnemyEstimatedPowerLowerBoundDelta, power + common.RaidEnemyEstimatedPowerUpperBoundDelta, common.RaidRatingMin, common.RaidRatingMax),
                ArmyOverview = Overview(map.Army),
                UserId = enemy.Public.Id,
                IsRevenge = revengeId != 0,
            };
            player.FoundRaid = new Player.Raid { Enemy = enemy, Map = map, Response = response };
            return response;
        }

        /// <summary>
        /// The units of an army and how many of each.
        /// </summary>
        private static ArmyReserve Overview(ArmyContainerBase army)
        {
            var overview = new ArmyReserve();
            for (int i = 0; i < army.CellsCount; i++)
            {
                var cell = army.GetCellData(i);
                if (cell.Item is Unit && cell.Count > 0)
                    overview.AddUnitToArmy((Unit)cell.Item, cell.Count);
            }
            return overview;
        }

        /// <summary>
        /// Every battle the stand-in ran, for the players' logs and replays.
        /// </summary>
        public void AddToBattleLog(ServerBattle battle, BattleResults results)
        {
            Func<BattleResultsPlayer, BattleLogPlayer> side = p =>
            {
                Player who = _players.Find(x => x.Public.Id == p.PlayerId);
                return new BattleLogPlayer
                {
                    PlayerId = p.PlayerId,
                    HeroLevel = p.Hero != null ? p.Hero.Level : 0,
                    TownHallLevel = who != null && who.Profile.MapManager.HomeTown != null ? who.Profile.MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level : 0,
                    Exp = battle.Type.GetExp(p.PlayerId, results),
                    Army = Overview(p.ArmyBefore),
                };
            };
            var entry = new BattleLogEntry
            {
                Id = _battleLog.Count + 1,
                BattleType = battle.Type.Type,
                ReplayAvailable = battle.Type.ShouldStoreLog(),
                Time = Time.Now,
                Attacker = side(results.Attacker),
                Defender = side(results.Defender),
                ResourcesStolen = new ItemStorage().Add(results.GrabbedLoot ?? new ItemStorage()).Add(results.RewardLoot ?? new ItemStorage()),
                RatingAdded = battle.Type.GetRaidScore(results.Attacker.PlayerId, results),
                WinningPlayerId = results.WinnerPlayerId,
            };
            _battleLog.Add(new KeyValuePair<BattleLogEntry, BattleLogData>(entry, battle.Simulator.Log));
        }
    }
}

// Game server stand-in: the ratings, from the players it holds: the top players and clans (by the
// rating the server keeps for each player), the league table, the arena (online) rating and the
// leaderboards of the game events.
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Heroes.Common.Ratings;
using BattleResultsMessage = Heroes.Common.Game.QuestConditions.QuestMessages.BattleResults;

namespace Heroes.GameServer
{
    public partial class GameServer
    {
        private const int TopSize = 100;

        private static Balance _arenaScoresCounted;

        public static int Rating(Player player)
        {
            return player.ServerItems.GetItemCount(CurrencyItem.Rating);
        }

        public static int TownhallLevel(Player player)
        {
            var town = player.Profile.MapManager.HomeTown;
            return town != null ? town.GetComponent<TypeLevelComponent>().BalanceData.Level : 0;
        }

        private bool AnswerRating(Player player, object op, out object answer)
        {
            var leagues = Balance.CommonBalance.LeagueBalance;
            var tables = Balance.CommonBalance.OnlineRatingsBalance;
            if (op is GetTopPlayersRequest)
                answer = new GetTopPlayersResponse { Data = _players.OrderByDescending(Rating).Take(TopSize).Select(LeagueEntry).ToList() };
            else if (op is GetTopClansRequest)
                answer = new GetTopClansResponse { Data = _clans.Values.Select(c => c.Info()).OrderByDescending(c => c.Summary.Score).Take(TopSize).ToList() };
            else if (op is GetLeagueTableRequest)
            {
                int league = leagues.FindLeague(Rating(player), false);
                answer = new GetLeagueTableResponse
                {
                    Table = new LeagueTable
                    {
                        League = league,
                        Division = "1",
                        EndTime = LeagueEnd(leagues, player.Profile.CurrentThinkTime),
                        Data = _players.Where(p => leagues.FindLeague(Rating(p), false) == league).OrderByDescending(Rating)
                            .Take(leagues.PlayersInTable > 0 ? leagues.PlayersInTable : TopSize).Select(LeagueEntry).ToList()
                    }
                };
            }
            else if (op is GetOnlineRatingRequest)
            {
                int table = tables.FindTableByHeroLevel(player.Profile.Hero.Level);
                answer = new GetOnlineRatingResponse
                {
                    TableId = table,
                    MyScore = player.ArenaScore,
                    Data = _players.Where(p => tables.FindTableByHeroLevel(p.Profile.Hero.Level) == table).OrderByDescending(p => p.ArenaScore)
                        .Take(TopSize).Select(OnlineEntry).ToList()
                };
            }
            else if (op is GetOnlineRatingTopPlayersRequest)
                answer = new GetOnlineRatingTopPlayersResponse { Data = _players.OrderByDescending(p => p.ArenaScore).Take(TopSize).Select(OnlineEntry).ToList() };
            else if (op is GetLeaderboardRequest)
                answer = Leaderboard(player, (GetLeaderboardRequest)op);
            else
            {
                answer = null;
                return false;
            }
            return true;
        }

        private static LeagueEntry LeagueEntry(Player player)
        {
            return new LeagueEntry
            {
                PlayerId = player.Public.Id,
                Score = Rating(player),
                TownhallLevel = TownhallLevel(player),
                HeroLevel = player.Profile.Hero.Level,
                RaidWonCount = player.Profile.Counters.RaidWonCount,
                DefenceWonCount = player.Profile.Counters.DefenceWonCount
            };
        }

        private static OnlineRatingEntry OnlineEntry(Player player)
        {
            return new OnlineRatingEntry { PlayerId = player.Public.Id, Score = player.ArenaScore, HeroLevel = player.Profile.Hero.Level };
        }

        /// <summary>
        /// The league runs from the balance's start to its end, and again for as long after.
        /// </summary>
        private static Time LeagueEnd(LeagueBalance leagues, Time now)
        {
            int start = leagues.StartTime.ToNetTime().Seconds;
            int end = leagues.EndTime.ToNetTime().Seconds;
            int length = Math.Max(1, end - start);
            if (now.Seconds >= end)
                end += ((now.Seconds - end) / length + 1) * length;
            return Time.FromSeconds(end);
        }

        /// <summary>
        /// A game event's leaderboard ("GameEvent/" and the id of the event's run): the scores of
        /// its group, highest first, and the player's own score and place.
        /// </summary>
        private GetLeaderboardResponse Leaderboard(Player player, GetLeaderboardRequest request)
        {
            long run = _players.SelectMany(p => p.GameEventScores.Keys).FirstOrDefault(r => GameEventsLogic.CreateLeaderboardId(r) == request.Id);
            var scores = RunScores(run, request.Group);
            var response = new GetLeaderboardResponse
            {
                Data = scores.Skip(Math.Max(0, request.Offset)).Take(request.Count > 0 ? request.Count : TopSize)
                    .Select(s => new LeaderboardRecord { PlayerId = s.Key.Public.Id, Score = s.Value.Score }).ToList()
            };
            int mine = scores.FindIndex(s => s.Key == player);
            if (mine >= 0)
            {
                response.MyScore = scores[mine].Value.Score;
                response.MyPlace = mine + 1;
            }
            return response;
        }

        /// <summary>
        /// The players' scores in a run of a game event and group, highest first.
        /// </summary>
        private List<KeyValuePair<Player, GameEventPlayerScoreData>> RunScores(long run, string group)
        {
            var scores = new List<KeyValuePair<Player, GameEventPlayerScoreData>>();
            foreach (var p in _players)
            {
                GameEventPlayerScoreData score;
                if (p.GameEventScores.TryGetValue(run, out score) && (group == null || score.Group == group))
                    scores.Add(new KeyValuePair<Player, GameEventPlayerScoreData>(p, score));
            }
            scores.Sort((l, r) => r.Value.Score.CompareTo(l.Value.Score));
            return scores;
        }

        /// <summary>
        /// The arena score of an online battle counts for the server's players whose results are
        /// applied (BattleType.ApplyBattleResults publishes them); once for each loaded balance.
        /// </summary>
        private static void CountArenaScores()
        {
            if (_arenaScoresCounted == Balance.Instance || Balance.Instance == null)
                return;
            _arenaScoresCounted = Balance.Instance;
            Balance.Instance.Subscribe<BattleResultsMessage>((context, msg) =>
            {
                var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
                var player = profile != null ? profile.SystemContext as Player : null;
                if (player != null && msg.BattleType != null)
                    player.ArenaScore += msg.BattleType.GetArenaScore(profile.ProfileId, msg.Results);
            });
        }
    }
}

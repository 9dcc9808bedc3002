// Game server stand-in: the search for an online or a training battle. Two searching players are
// matched and told of each other (EnemyFound); once both accept (BattleApproved) they play one
// battle against each other, run by the project's BattleSimulator.
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using SearchMode = Heroes.Common.Operations.SearchOnlineBattleRequest.SearchMode;
using BattleType = Heroes.Common.Game.Battle.BattleType.BattleType;
using State = Heroes.Common.Operations.OnlineBattleStateEvent.enState;

namespace Heroes.GameServer
{
    public partial class GameServer
    {
        private readonly List<OnlineSearch> _searches = new List<OnlineSearch>();

        /// <summary>
        /// A player searching, and the enemy found for them until both accept.
        /// </summary>
        private class OnlineSearch
        {
            public Player Player;
            public SearchOnlineBattleRequest Request;
            public OnlineSearch Enemy;
            public bool Attacks;
            public bool Accepted;
            public OnlineBattleData Data;

            public bool Open(SearchMode mode)
            {
                return Enemy == null && Request.Mode == mode && Player.Session != null;
            }
        }

        private bool AnswerOnline(Player player, object op)
        {
            if (op is SearchOnlineBattleRequest)
                Search(player, (SearchOnlineBattleRequest)op);
            else if (op is StopSearchOnlineBattleRequest)
                Leave(_searches.Find(s => s.Player == player));
            else if (op is AcceptEnemyRequest)
            {
                OnlineSearch search = _searches.Find(s => s.Player == player && s.Enemy != null);
                if (search != null && !((AcceptEnemyRequest)op).Accept)
                    Leave(search);
                else if (search != null)
                    Accept(search);
            }
            else
                return false;
            SendOnlineAvailability();
            return true;
        }

        /// <summary>
        /// An online battle's enemy is a searching player whose estimated power is near enough; a
        /// training battle's is the waiting player with the id asked for.
        /// </summary>
        private void Search(Player player, SearchOnlineBattleRequest request)
        {
            Leave(_searches.Find(s => s.Player == player));
            var search = new OnlineSearch { Player = player, Request = request };
            _searches.Add(search);
            Send(search, State.SearchingForEnemy);
            if (request.Mode == SearchMode.OnlineBattle)
                MatchOnline(search);
            else if (request.Mode == SearchMode.TrainingSearch)
            {
                OnlineSearch enemy = _searches.Find(s => s.Open(SearchMode.TrainingWait) && s.Player.Public.Id == request.TrainingEnemyId);
                if (enemy != null)
                    Match(enemy, search);
                else
                    Leave(search, State.Error);
            }
        }

        private void MatchOnline(OnlineSearch search)
        {
            int power = Power(search.Player);
            OnlineSearch enemy = _searches.Find(s => s != search && s.Open(SearchMode.OnlineBattle)
                && Math.Abs(Power(s.Player) - power) <= Balance.CommonBalance.OnlineEnemyEstimatedPowerMaxDelta);
            if (enemy != null)
                Match(enemy, search);
        }

        /// <summary>
        /// The one who searched first attacks. An online battle's bet is the lower of the two bet
        /// tiers; each player's rating variants are reckoned from their own side, as the search
        /// window shows them.
        /// </summary>
        private void Match(OnlineSearch attacker, OnlineSearch defender)
        {
            attacker.Enemy = defender;
            defender.Enemy = attacker;
            attacker.Attacks = true;
            OnlinePvpBet bet = null;
            if (attacker.Request.Mode == SearchMode.OnlineBattle)
                bet = Balance.MapObjectsCommonBalance.GetOnlinePvpBetById(Math.Min(attacker.Player.Profile.OnlineBattlesBetTier, defender.Player.Profile.OnlineBattlesBetTier));
            foreach (OnlineSearch search in new[] { attacker, defender })
            {
                search.Data = new OnlineBattleData
                {
                    EnemyId = search.Enemy.Player.Public.Id,
                    Bet = bet,
                    RatingValueVariants = bet != null ? RatingVariants(search.Player, search.Enemy.Player) : null
                };
                Send(search, State.EnemyFound);
            }
        }

        private void Accept(OnlineSearch search)
        {
            search.Accepted = true;
            if (!search.Enemy.Accepted)
                return;
            OnlineSearch attacker = search.Attacks ? search : search.Enemy;
            OnlineSearch defender = attacker.Enemy;
            _searches.Remove(attacker);
            _searches.Remove(defender);
            Send(attacker, State.BattleApproved);
            Send(defender, State.BattleApproved);
            BattleType type = attacker.Data.Bet != null
                ? (BattleType)new OnlineBattle(attacker.Data.Bet, attacker.Data.RatingValueVariants)
                : new TrainingBattle();
            new ServerBattle(this, type).Start(attacker.Player, OnlineSide(attacker.Player), defender.Player, OnlineSide(defender.Player));
        }

        /// <summary>
        /// The search ends; an enemy found for it searches again, or, asking for that player's
        /// training battle, is told it failed.
        /// </summary>
        private void Leave(OnlineSearch search, State? state = null)
        {
            if (search == null)
                return;
            _searches.Remove(search);
            if (state != null)
                Send(search, state.Value);
            OnlineSearch enemy = search.Enemy;
            if (enemy == null)
                return;
            enemy.Enemy = null;
            enemy.Attacks = enemy.Accepted = false;
            enemy.Data = null;
            if (enemy.Request.Mode == SearchMode.TrainingSearch)
                Leave(enemy, State.Error);
            else
            {
                Send(enemy, State.SearchingForEnemy);
                if (enemy.Request.Mode == SearchMode.OnlineBattle)
                    MatchOnline(enemy);
            }
        }

        private static void Send(OnlineSearch search, State state)
        {
            if (search.Player.Session != null)
                search.Player.Session.SendEvent(new OnlineBattleStateEvent { State = state, Data = search.Data });
        }

        /// <summary>
        /// Every player online hears how many others wait for an online battle.
        /// </summary>
        private void SendOnlineAvailability()
        {
            foreach (Player player in _players.Where(p => p.Session != null))
                player.Session.SendEvent(new OnlineBattleAvailabilityEvent { PlayersCount = _searches.Count(s => s.Player != player && s.Open(SearchMode.OnlineBattle)) });
        }

        private static int Power(Player player)
        {
            return player.Profile.EstimatePower(ArmyType.Online).ComputeFinalValue();
        }

        private static RatingValueVariants RatingVariants(Player player, Player enemy)
        {
            int power = Power(player);
            int delta = Balance.CommonBalance.OnlineEnemyEstimatedPowerMaxDelta;
            return new RatingValueVariants(power, Power(enemy), power - delta, power + delta, Balance.CommonBalance.OnlinePvpRatingMin, Balance.CommonBalance.OnlinePvpRatingMax);
        }

        /// <summary>
        /// The player's side: the online army (the battle type has it set up in the battle) and
        /// the units the player has unlocked, at their upgrade levels, to set it up with.
        /// </summary>
        private static BattlePlayer OnlineSide(Player player)
        {
            BattlePlayer side = player.ToBattlePlayer(player.Profile.GetArmyComponent<OnlineArmyComponent>());
            side.AvailableUnits = player.Profile.GetAvailableUnitsUpgrades().Values
                .Where(u => u.Unlocked && u.UnitBalanceData != null).Select(u => new Unit(u.UnitBalanceData)).ToList();
            return side;
        }
    }
}

// Game server stand-in: the daily quests it hands out (a quest for each free slot, its rarity, goal
// and reward by the balance's daily quest rules), the game events running (their runs and the
// players' scores) and the gambling game (cards dealt and the outcome drawn by the
// GamblingGameBalance rules; a prize comes as a gift).
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using BalanceGameEvent = Heroes.Common.Balance.GameEvents.GameEventData;

namespace Heroes.GameServer
{
    public partial class GameServer
    {
        private readonly Random _random = new Random();

        private bool AnswerQuests(Player player, object op, out object answer)
        {
            answer = null;
            if (op is SkipDailyQuestRequest)
            {
                var skip = (SkipDailyQuestRequest)op;
                int skipped = player.Profile.DailyQuestManager.Slots[skip.SlotId].QuestId;
                skip.ExecuteCommonLogic(player);
                NewDailyQuests(player, skipped);
            }
            else if (op is SubscribeGamblingGameRequest)
            {
                if (player.GamblingCards == null)
                    DealGamblingCards(player);
                player.Session.SendEvent(new GamblingGameEvent { Cards = player.GamblingCards });
            }
            else if (op is UnsubscribeGamblingGameRequest)
            {
            }
            else if (op is PlayGamblingGameRequest)
                answer = PlayGamblingGame(player, (PlayGamblingGameRequest)op);
            else
                return false;
            return true;
        }

        /// <summary>
        /// A quest for each free slot whose time has come, unless the last ones are not
        /// acknowledged yet; a slot left without a quest waits the shortest cooldown.
        /// </summary>
        private void NewDailyQuests(Player player, int skipped = 0)
        {
            if (player.Tasks.Values.Any(t => t is UpdateDailyQuestsEvent))
                return;
            var slots = player.Profile.DailyQuestManager.Slots;
            var now = player.Profile.CurrentThinkTime;
            var changes = new List<UpdateDailyQuestsEvent.SlotData>();
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].QuestId != 0 || slots[i].NextGenTime > now)
                    continue;
                var used = slots.Select(s => s.QuestId).Concat(changes.Select(c => c.Slot.QuestId)).Concat(new[] { skipped });
                var change = NewDailyQuest(player, used.ToList(), changes.Select(c => c.Slot.Rarity).Concat(slots.Where(s => s.QuestId != 0).Select(s => s.Rarity)).ToList());
                change.SlotId = i;
                changes.Add(change);
            }
            if (changes.Count > 0)
                player.SendTask(new UpdateDailyQuestsEvent { DailyQuestSlots = changes });
        }

        private UpdateDailyQuestsEvent.SlotData NewDailyQuest(Player player, List<int> used, List<int> raritiesUsed)
        {
            var balance = Balance.CommonBalance.DailyQuestBalance;
            int th = TownhallLevel(player);
            var now = player.Profile.CurrentThinkTime;
            var candidates = new List<KeyValuePair<Quest, int>>();
            foreach (var quest in Balance.QuestBalance.Data.Where(q => q.Tag == QuestTag.Daily && !used.Contains(q.GetId())))
            {
                var data = quest.DailyQuestData ?? new DailyQuestData();
                if (th < (data.MinTownhallLevel ?? 0) || th > (data.MaxTownhallLevel ?? int.MaxValue))
                    continue;
                foreach (var rarity in balance.Rarities)
                {
                    if (rarity.Key >= (data.MinRariry ?? 0) && rarity.Key <= (data.MaxRariry ?? int.MaxValue)
                        && raritiesUsed.Count(r => r == rarity.Key) < rarity.Value.MaxCountAtSameTime)
                        candidates.Add(new KeyValuePair<Quest, int>(quest, rarity.Key));
                }
            }
            if (candidates.Count == 0)
            {
                var wait = balance.Rarities.Values.Min(r => r.CooldownAfterComplete);
                return new UpdateDailyQuestsEvent.SlotData { Slot = new DailyQuestManager.DailyQuestSlot { NextGenTime = now + wait.ToNetTime() } };
            }

            // A quest, then its rarity by the rarities' weights.
            var chosen = candidates[_random.Next(candidates.Count)].Key;
            var rarities = candidates.Where(c => c.Key == chosen).Select(c => c.Value).ToList();
            int roll = _random.Next(rarities.Sum(r => balance.Rarities[r].ProbabilityWeight));
            int rarityId = rarities.Last();
            foreach (int r in rarities)
            {
                roll -= balance.Rarities[r].ProbabilityWeight;
                if (roll < 0)
                {
                    rarityId = r;
                    break;
                }
            }
            var rarityData = balance.Rarities[rarityId];
            var goals = chosen.DailyQuestData != null ? chosen.DailyQuestData.GoalsByThLevel : null;
            int goal = goals != null && goals.Count > 0 ? goals[Math.Min(Math.Max(th, 1), goals.Count) - 1] : 1;
            var reward = new ItemStorage();
            var thData = balance.TownhallLevels.Where(l => l.Key <= th).OrderBy(l => l.Key).Select(l => l.Value).LastOrDefault();
            if (thData != null)
            {
                reward.Add(CurrencyItem.Gold, (int)(thData.GoldReward * rarityData.GoldRewardScaler));
                reward.Add(CurrencyItem.Premium, (int)(thData.PremiumReward * rarityData.PremiumRewardScaler));
            }
            return new UpdateDailyQuestsEvent.SlotData
            {
                Slot = new DailyQuestManager.DailyQuestSlot { QuestId = chosen.GetId(), Rarity = rarityId, NextGenTime = now },
                QuestState = new QuestStateManager.QuestData { State = QuestState.Active, GoalScaler = rarityData.GoalScaler * goal, Reward = reward }
            };
        }

        /// <summary>
        /// A daily quest the server saw finish counts for the game events; one it saw closed frees
        /// its slot until the rarity's cooldown is over.
        /// </summary>
        private static void OnDailyQuestState(Player player, UpdateQuestStateRequest update)
        {
            var manager = player.Profile.DailyQuestManager;
            int slot = manager.Slots.FindIndex(s => s.QuestId == update.Id && s.QuestId != 0);
            if (slot < 0)
                return;
            var state = player.Profile.QuestStateManager.GetState(update.Id);
            if (update.State == QuestState.Finished && state == QuestState.Finished)
                Balance.Instance.Publish(player.GetQuestExecutionContext(), new DailyQuestFinished { Rarity = manager.Slots[slot].Rarity });
            if (update.State == QuestState.Closed && state == QuestState.Closed)
                manager.OnSlotClosed(slot);
        }

        /// <summary>
        /// The run of a game event going on at the time, or the next one; null when it is over.
        /// A run's id is the event's id times 100000 plus the run's number.
        /// </summary>
        public static GameEventData GameEventRun(BalanceGameEvent gameEvent, Time now)
        {
            int start = gameEvent.StartDate.ToNetTime().Seconds;
            int length = (int)gameEvent.Duration.TotalSeconds;
            int repeat = (int)gameEvent.RepeatDuration.TotalSeconds;
            int run = 0;
            if (repeat > 0 && now.Seconds > start)
            {
                run = (now.Seconds - start) / repeat;
                if (now.Seconds >= start + run * repeat + length)
                    run++;
            }
            start += run * repeat;
            if (now.Seconds >= start + length)
                return null;
            var variables = new List<KeyValuePair<string, object>>();
            if (gameEvent.ScoreCounter != null)
                gameEvent.ScoreCounter.FillTextVariables(variables);
            return new GameEventData
            {
                Id = gameEvent.Id * 100000L + run,
                StartTime = Time.FromSeconds(start),
                EndTime = Time.FromSeconds(start + length),
                Edid = gameEvent.Edid,
                ImageName = gameEvent.ImageName,
                TextName = gameEvent.TextName,
                TextVariables = variables,
                Groups = gameEvent.GroupSelector.GetGroups()
            };
        }

        private static List<GameEventData> CurrentGameEvents(Time now)
        {
            return Balance.GameEventsBalance.Data.Select(e => GameEventRun(e, now)).Where(e => e != null).ToList();
        }

        /// <summary>
        /// The player's scores in the game events, with the places they hold.
        /// </summary>
        private List<GameEventPlayerScoreData> Scores(Player player)
        {
            foreach (var score in player.GameEventScores.Values)
                score.Place = RunScores(score.Id, score.Group).FindIndex(s => s.Key == player) + 1;
            return player.GameEventScores.Values.ToList();
        }

        /// <summary>
        /// CardsInGame cards of the balance, drawn by their weights, each at its initial odds.
        /// </summary>
        private void DealGamblingCards(Player player)
        {
            var pool = Balance.GamblingGameBalance.Data.ToList();
            player.GamblingCards = new List<GamblingGameEvent.GamblingGameCard>();
            while (pool.Count > 0 && player.GamblingCards.Count < Balance.GamblingGameBalance.CardsInGame)
            {
                int roll = _random.Next(Math.Max(1, pool.Sum(c => c.Weight)));
                var card = pool.FirstOrDefault(c => (roll -= c.Weight) < 0) ?? pool[0];
                pool.Remove(card);
                player.GamblingCards.Add(new GamblingGameEvent.GamblingGameCard { BalanceId = card.Id, Probability = card.InitialProbability });
            }
        }

        /// <summary>
        /// The price (or the free game) is taken as on the client; the chosen card wins with its
        /// odds plus the arena's bonus for the games played before. A win sends the card's reward
        /// as a gift and deals new cards; a loss raises every card's odds.
        /// </summary>
        private PlayGamblingGameResponse PlayGamblingGame(Player player, PlayGamblingGameRequest request)
        {
            var balance = Balance.GamblingGameBalance;
            var profile = player.Profile;
            if (player.GamblingCards == null)
                DealGamblingCards(player);
            var card = player.GamblingCards.Find(c => c.BalanceId == request.CardBalanceId);
            Refuse(card == null);
            decimal bonus = balance.GetAdditionalProbability(profile);
            request.Prepare(player);
            bool won = (decimal)_random.NextDouble() < card.Probability + bonus;
            Balance.Instance.Publish(player.GetQuestExecutionContext(), new GamblingGamePlayed { IsWin = won });
            if (won)
            {
                var cardData = balance.GetData(card.BalanceId);
                player.SendTask(new ApplyProfileDataEvent
                {
                    Gifts = new List<Gift>
                    {
                        new Gift
                        {
                            Message = "gambling_game_reward",
                            Variables = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("card", cardData.Edid) },
                            Items = cardData.Reward.Clone(),
                            CreationTime = profile.CurrentThinkTime,
                            ExpirationTime = profile.CurrentThinkTime + balance.RewardExpirationTime.ToNetTime()
                        }
                    }
                });
                DealGamblingCards(player);
            }
            else
            {
                foreach (var c in player.GamblingCards)
                    c.Probability += balance.GetData(c.BalanceId).ProbabilityIncreaseOnPlay;
            }
            return new PlayGamblingGameResponse { WinCardBalanceId = won ? card.BalanceId : 0, GamblingGameState = new GamblingGameEvent { Cards = player.GamblingCards } };
        }
    }
}

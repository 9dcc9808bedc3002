/*
 * Runs a card gambling round on the client. Cards show server-sent win chances; the player selects
 * one and plays for free or for a price, and a flash sequence ends on the server-reported winning
 * card or on a lose flash. Run subscribes to GamblingGameEvent and asks the server for updates,
 * and Stop undoes both. A three-value state gates input, and events that arrive during a round are
 * held back until it ends. GamblingCard holds each card's balance entry and two animated
 * probability values, which it shows as percentages.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Heroes.Common.Game;
using Heroes.Common.Operations;

using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;

using MathLib;

public class GamblingGameWindow : Window
{
    /// <summary>
    /// Transitions: WaitingForData to Working on the first applied event; Working to Playing when
    /// play is sent; Playing back to Working near the end of PlayCoroutine.
    /// </summary>
    private enum GameState
    {
        WaitingForData,
        Working,
        Playing
    }

    private List<ClanWindowElement> _panels = new List<ClanWindowElement>();
    private MyScrollRect _scrollRect;
    private List<ISubscription> _subscriptions = new List<ISubscription>();
    private List<GamblingCard> _cards = new List<GamblingCard>();

    private GamblingCard _selectedCard = null;
    /// <summary>
    /// Holds the latest event received while Playing; only one is kept, so a newer event replaces
    /// an older one.
    /// </summary>
    private GamblingGameEvent _delayedEvent = null;
    private GameState _state = GameState.WaitingForData;

    public void Init()
    {
        Utils.ApplyClickAction(gameObject, "PlayFreeButton", OnPlayClicked);
        Utils.ApplyClickAction(gameObject, "PlayButton", OnPlayClicked);

        // Events are matched to _cards by index, so an event is expected to carry at most this
        // many cards.
        for (int i = 0; i < Balance.GamblingGameBalance.CardsInGame; ++i)
        {
            var cardObject = Utils.Instantiate(gameObject, "CardPrefab");
            var card = cardObject.RequireComponent<GamblingCard>();
            card.Init(this);


            // Playing the animation and jumping to its end shows the card closed at once, without
            // the animation running visibly.
            Utils.PlayAnimation(card.gameObject, "Close");
            Utils.SetAnimationTimeToEnd(card.gameObject, "Close");

            Utils.ApplyClickAction(card.gameObject, () =>
            {
                OnCardClick(card);
            });

            _cards.Add(card);
        }

        Utils.PlayAnimation(gameObject, "FinishPlayGamblingGame");
        Utils.SetAnimationTimeToEnd(gameObject, "FinishPlayGamblingGame");

        UpdateButtons();
    }

    private void UpdateButtons()
    {
        // The free game is available once its refresh time has passed; otherwise the paid button
        // shows the balance price.
        if (GameManager.NetworkConnection.PrivateProfile.FreeGamblingGameNextRefreshTime <= GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime)
        {
            Utils.SetVisible(gameObject, "PlayFreeButton", true);
            Utils.SetVisible(gameObject, "PlayButton", false);
        }
        else
        {
            Utils.SetVisible(gameObject, "PlayFreeButton", false);
            Utils.SetVisible(gameObject, "PlayButton", true);
            Utils.SetItemStorage(gameObject, "PlayButton", Balance.GamblingGameBalance.GetPlayPrice(GameManager.NetworkConnection.PrivateProfile), null, false, null);
        }

        // Shows the number of the coming game: with 4 games played, %number% becomes 5.
        Utils.SetText(gameObject, "GameNumberText", GameEngine.Localization.GetTextForce("gambling_game_window/game_number").Replace("%number%", (GameManager.NetworkConnection.PrivateProfile.GamblingGamesPlayed + 1).ToString()));

        // The bonus is a fraction, so multiplying by 100 and using format 0.#### gives up to four
        // decimals: 0.025 becomes 2.5.
        string probabilityText = (Balance.GamblingGameBalance.GetAdditionalProbability(GameManager.NetworkConnection.PrivateProfile) * 100).ToString("0.####");
        Utils.SetText(gameObject, "AdditionalProbabilityText", GameEngine.Localization.GetTextForce("gambling_game_window/additional_probability").Replace("%count%", probabilityText));

        Heroes.Common.NetworkFramework.Time timeToRefresh = GameManager.NetworkConnection.PrivateProfile.FreeGamblingGameNextRefreshTime - GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime;
        // The countdown shows only while whole seconds remain before the free game.
        if (timeToRefresh.Seconds > 0)
        {
            Utils.SetVisible(gameObject, "NextFreeGameText", true);
            Utils.SetText(gameObject, "NextFreeGameText", GameEngine.Localization.GetTextForce("gambling_game_window/next_free_spin").Replace("%time%", Utils.FormatTime(timeToRefresh)));
        }
        else
        {
            Utils.SetVisible(gameObject, "NextFreeGameText", false);
        }
    }

    private void OnPlayClicked()
    {
        // With no data yet or no card selected, a 2 second error popup is shown. Past that check,
        // anything but Working is ignored, so clicks during Playing do nothing.
        if (_state == GameState.WaitingForData || _selectedCard == null)
        {
            GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("gambling_game_window/select_card_popup_message"), 2f);
            return;
        }

        if (_state != GameState.Working)
            return;

        System.Action playAction = () =>
        {
            // Playing is set before sending, which blocks further clicks and defers incoming
            // events until the round ends.
            _state = GameState.Playing;
            PlayGamblingGameRequest request = new PlayGamblingGameRequest
            {
                CardBalanceId = _selectedCard.CardBalance.GetId()
            };

            // The bonus is read before the request goes out and handed to PlayCoroutine, so the
            // cards are updated with the bonus as it stood when play was pressed.
            decimal additionalProbability = Balance.GamblingGameBalance.GetAdditionalProbability(GameManager.NetworkConnection.PrivateProfile);

            request.Prepare(GameManager.NetworkConnection);
            GameManager.NetworkConnection.Protocol.SendBsonOperation(request, delegate (OperationResponse response)
            {
                GameManager.Instance.StartCoroutine(PlayCoroutine(response.Extract<PlayGamblingGameResponse>(), additionalProbability));
            });
        };

        // A free play runs at once. A paid play runs only through
        // NotEnoughMoneyWindow.ShowIfNeed's callback with the balance price.
        if (GameManager.NetworkConnection.PrivateProfile.FreeGamblingGameNextRefreshTime <= GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime)
        {
            playAction();
        }
        else
        {
            var playPrice = Balance.GamblingGameBalance.GetPlayPrice(GameManager.NetworkConnection.PrivateProfile);

            NotEnoughMoneyWindow.ShowIfNeed(playPrice, delegate()
            {
                Debug.Log("playAction");
                playAction();
            });
        }
    }

    private void OnCardClick(GamblingCard clickedCard)
    {
        // True here means no card was selected before this click. A first selection hides the
        // bonus on every other card and keeps it on the clicked one. A later selection hides it on
        // the previous card and shows it on the new one.
        bool selectedPrev = false;
        
        if (_selectedCard == null)
        {
            foreach (var card in _cards)
            {
                if (card == clickedCard)
                    continue;
                Utils.PlayAnimation(card.gameObject, "HideAdditionalProbability");
            }
            selectedPrev = true;
        }
        else
        {
            // Clicking the card that is already selected deselects it and then replays Select and
            // ShowAdditionalProbability on it.
            Utils.PlayAnimation(_selectedCard.gameObject, "Deselect");
            Utils.PlayAnimation(_selectedCard.gameObject, "HideAdditionalProbability");
        }

        _selectedCard = clickedCard;

        if (_selectedCard != null)
        {
            Utils.PlayAnimation(_selectedCard.gameObject, "Select");
            if (!selectedPrev)
            {
                Utils.PlayAnimation(_selectedCard.gameObject, "ShowAdditionalProbability");
            }
        }

        GameEngine.SoundManager.PlaySound("general/button_click");
    }

    private void OnGamblingGameEvent(GamblingGameEvent e)
    {
        // While a round animates, the event is stored and replayed at the end of PlayCoroutine
        // instead of changing the cards mid-animation.
        if (_state == GameState.Playing)
        {
            _delayedEvent = e;
            return;
        }

        ApplyGamblingGameEvent(e, Balance.GamblingGameBalance.GetAdditionalProbability(GameManager.NetworkConnection.PrivateProfile));
    }

    private void ApplyGamblingGameEvent(GamblingGameEvent e, decimal additionalProbabilityIncrease)
    {
        // Cards are matched by position, so the event's card order decides which GamblingCard
        // shows which balance entry.
        for (int i = 0; i < e.Cards.Count; ++i)
        {
            _cards[i].UpdateData(e.Cards[i], additionalProbabilityIncrease);
        }

        // Only the first event moves the state to Working and plays the open animation; later
        // events only refresh the shown values.
        if (_state == GameState.WaitingForData)
        {
            _state = GameState.Working;
            StartCoroutine(OpenAnimCoroutine());
        }
    }

    private IEnumerator OpenAnimCoroutine()
    {
        foreach (var card in _cards)
        {
            Utils.PlayAnimation(card.gameObject, "Open");
            GameEngine.SoundManager.PlaySound("GamblingGame/CardOpen");
            Utils.PlayAnimation(card.gameObject, "ShowAdditionalProbability");
            Utils.SetAnimationTimeToEnd(card.gameObject, "ShowAdditionalProbability");
            Utils.PlayAnimation(card.gameObject, "Deselect");
            Utils.SetAnimationTimeToEnd(card.gameObject, "Deselect");
            // Cards open 0.1 seconds apart, so 5 cards take about 0.5 seconds.
            yield return new WaitForSeconds(0.1f);
        }
    }

    private IEnumerator PlayCoroutine(PlayGamblingGameResponse response, decimal additionalProbabilityIncrease)
    {
        // The response carries the updated game state. Since the state is Playing here, applying
        // it refreshes values without restarting the open animation.
        ApplyGamblingGameEvent(response.GamblingGameState, additionalProbabilityIncrease);
        
        Utils.PlayAnimation(gameObject, "StartPlayGamblingGame");
        while(Utils.IsAnimationPlaying(gameObject, "StartPlayGamblingGame"))
        {
            yield return new WaitForEndOfFrame();
        }

        // The bonus is added onto the shown chance and the increase display drops to 0; the loop
        // then waits until the value animation finishes.
        _selectedCard.CurrentProbability.AddValue(_selectedCard.IncreaseProbability.Target);
        _selectedCard.IncreaseProbability.SetValue(0);

        while (_selectedCard.CurrentProbability.IsAnimating)
        {
            yield return new WaitForEndOfFrame();
        }
        
        Utils.PlayAnimation(_selectedCard.gameObject, "Deselect");
        Utils.PlayAnimation(_selectedCard.gameObject, "HideAdditionalProbability");
        // Clearing the selection makes the player pick a card again for the next round.
        _selectedCard = null;

        // Warm-up: three passes over all cards, each flash 0.8 times the previous one, clamped at
        // 0.1 seconds, with half the flash length waited between flashes. The lengths run 0.8,
        // 0.64, 0.512 and so on; since 0.8^11 is about 0.086, the clamp applies from the 11th
        // flash on.
        const float minWaitTime = 0.1f;
        float waitTimeStart = 1f;
        for (int i = 0; i < 3; ++i)
        {
            foreach (var card in _cards)
            {
                waitTimeStart *= 0.8f;
                float waitTime = waitTimeStart;
                waitTime = Mathf.Max(waitTime, minWaitTime);
                Utils.PlayAnimation(card.gameObject, "Flash");
                Utils.SetAnimationLength(card.gameObject, "Flash", waitTime);
                GameEngine.SoundManager.PlaySound("GamblingGame/Flash");
                yield return new WaitForSeconds(waitTime / 2);
            }
        }

        // Builds 50 decoy flashes. Each draws a number in [0,1) and picks at random among cards
        // whose shown chance is at least that number, or null (a lose flash) if none qualify, so
        // likelier cards flash more often. For example, chances 0.3 and 0.6 with a draw of 0.45
        // leave only the second. The final result comes from response.WinCardBalanceId, not from
        // these draws.
        List<GamblingCard> cards = new List<GamblingCard>();
        List<GamblingCard> candidates = new List<GamblingCard>();
        for (int i = 0; i < 50; ++i)
        {
            float random = (float)MathLib.Random.Global.NextDouble();
            candidates.Clear();
            foreach (var card in _cards)
            {
                if (card.CurrentProbability.Target >= random)
                    candidates.Add(card);
            }


            if (candidates.Count > 0)
            {
                var candidate = candidates[MathLib.Random.Global.Next(candidates.Count)];
                cards.Add(candidate);
            }
            else
            {
                cards.Add(null);
            }
        }

        GamblingCard winCard = null;
        // An id of 0 means no win, and winCard stays null, as it also does if no card has the id;
        // the last flash is then a lose flash.
        if (response.WinCardBalanceId != 0)
            winCard = _cards.Find(x => x.CardBalance.GetId() == response.WinCardBalanceId);

        // The winner is appended last, so the sequence stops on the server's result.
        cards.Add(winCard);

        // Each wait is 0.1 + (i/count)^degree * 1.5. With 51 entries and degree 8, step 25 waits
        // about 0.105 seconds and step 50 about 1.38 seconds, so the flashes slow sharply at the
        // end. The random degree varies that curve each round.
        float degree = Math.Lerp(7.5f, 8.5f, (float)MathLib.Random.Global.NextDouble());
        for (int i = 0; i < cards.Count; ++i)
        {
            float lenght = (float)i / (float)cards.Count;
            float waitTime = minWaitTime + Mathf.Pow(lenght, degree) * 1.5f;
            if (cards[i] != null)
            {
                Utils.PlayAnimation(cards[i].gameObject, "Flash");
                Utils.SetAnimationLength(cards[i].gameObject, "Flash", waitTime);
            }
            else
            {
                Utils.PlayAnimation(gameObject, "FlashLose");
                Utils.SetAnimationLength(gameObject, "FlashLose", waitTime);
            }
            
            GameEngine.SoundManager.PlaySound("GamblingGame/Flash");
            yield return new WaitForSeconds(waitTime);
        }

        // Only the winning card plays FinishWithWin; every other card closes, and all cards close
        // on a loss.
        foreach (var card in _cards)
        {
            if (card == winCard)
                Utils.PlayAnimation(card.gameObject, "FinishWithWin");
            else
                Utils.PlayAnimation(card.gameObject, "Close");
        }

        Utils.PlayAnimation(gameObject, "ShowResults");
        GameEngine.SoundManager.PlaySound("GamblingGame/CardOpen");

        if (winCard != null)
        {
            GameEngine.SoundManager.PlaySound("GamblingGame/Win");
            Utils.SetVisible(gameObject, "HeaderWin", true);
            Utils.SetVisible(gameObject, "HeaderLose", false);
            Utils.SetVisible(gameObject, "ResultWin", true);
            Utils.SetVisible(gameObject, "ResultLose", false);
        }
        else
        {
            Utils.PlayAnimation(gameObject, "FinishWithLose");
            Utils.SetVisible(gameObject, "HeaderWin", false);
            Utils.SetVisible(gameObject, "HeaderLose", true);
            Utils.SetVisible(gameObject, "ResultWin", false);
            Utils.SetVisible(gameObject, "ResultLose", true);
        }

        // Results stay on screen for 3 seconds before the window resets for the next round.
        yield return new WaitForSeconds(3f);

        // FlashLose is jumped to its end before FinishPlayGamblingGame plays, and the buttons are
        // refreshed because the free refresh time and price may have changed after playing.
        Utils.PlayAnimation(gameObject, "FlashLose");
        Utils.SetAnimationTimeToEnd(gameObject, "FlashLose");
        Utils.PlayAnimation(gameObject, "FinishPlayGamblingGame");
        UpdateButtons();

        if (winCard != null)
        {
            Utils.PlayAnimation(winCard.gameObject, "Close");
            GameEngine.SoundManager.PlaySound("GamblingGame/CardOpen");

            while (Utils.IsAnimationPlaying(winCard.gameObject, "Close"))
                yield return new WaitForEndOfFrame();
        }

        // Working is restored before the deferred event is replayed, so OnGamblingGameEvent
        // applies it instead of storing it again. It only refreshes values here, because the open
        // animation runs from the final yield.
        _state = GameState.Working;

        if (_delayedEvent != null)
        {
            OnGamblingGameEvent(_delayedEvent);
            _delayedEvent = null;
        }

        // Running the nested coroutine reopens every card for the next round.
        yield return OpenAnimCoroutine();
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    public override void Run()
    {
        base.Run();
        // The subscription is kept so Stop can remove it. The subscribe request makes the server
        // send the events that move the window out of WaitingForData.
        _subscriptions.Add(GameManager.NetworkConnection.EventHandler.Subscribe<GamblingGameEvent>(OnGamblingGameEvent));
        GameManager.NetworkConnection.Protocol.SendBsonOperation(new SubscribeGamblingGameRequest());
    }

    public override void Stop()
    {
        base.Stop();

        foreach (var sub in _subscriptions)
            sub.Unsubscribe();
        _subscriptions.Clear();
        
        GameManager.NetworkConnection.Protocol.SendBsonOperation(new UnsubscribeGamblingGameRequest());
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}

public class GamblingCard : MonoBehaviour
{
    public ValueAnimatorV2 CurrentProbability { get; private set; }
    public ValueAnimatorV2 IncreaseProbability { get; private set; }
    public GamblingGameEvent.GamblingGameCard CardState { get; private set; }
    public GamblingGameCard CardBalance { get; private set; }

    private Window _parentWnd;

    private string ToPercent(float val)
    {
        // The float is converted to decimal and rounded to two decimals after scaling, so 0.1234
        // shows as 12.34%.
        return (System.Math.Round((decimal)val * 100, 2)).ToString() + "%";
    }

    public void Init(Window parentWnd)
    {
        _parentWnd = parentWnd;
        // Each animator rewrites its text on every value change, so SetValue calls in UpdateData
        // animate the shown percentages.
        CurrentProbability = this.gameObject.AddComponent<ValueAnimatorV2>();
        CurrentProbability.AnimLength = 1.0f;
        CurrentProbability.OnValueChanged += (val) =>
        {
            Utils.SetText(gameObject, "CurrentProbabilityText", ToPercent(val));
        };
        
        IncreaseProbability = this.gameObject.AddComponent<ValueAnimatorV2>();
        IncreaseProbability.AnimLength = 1.0f;
        IncreaseProbability.OnValueChanged += (val) =>
        {
            Utils.SetText(gameObject, "IncreaseProbabilityText", "+" + ToPercent(val));
        };
        
        // Both values start at 0 until the first event supplies real data.
        CurrentProbability.Reset(0);
        IncreaseProbability.Reset(0);
    }

    public void UpdateData(GamblingGameEvent.GamblingGameCard card, decimal additionalProbabilityIncrease)
    {
        CardState = card;
        // The balance entry is looked up from the event's BalanceId; its id is what the play
        // request sends and what the win is matched against.
        CardBalance = Balance.GamblingGameBalance.GetData(card.BalanceId);

        // The shown increase is the card's own per-play increase plus the profile-wide bonus: 0.05
        // + 0.02 shows as +7%.
        decimal probabilityIncrease = CardBalance.ProbabilityIncreaseOnPlay + additionalProbabilityIncrease;

        CurrentProbability.SetValue((float)card.Probability);
        IncreaseProbability.SetValue((float)probabilityIncrease);

        Utils.SetItemStorage(gameObject, "Card", CardBalance.Reward);
    }

    void Start()
    {
    }

    void Update()
    {
    }
}

/*
 * Runs the main in-game panel: it binds the panel's buttons to open modal windows, subscribes to
 * profile and network events, and refreshes badges, button visibility and a quest hint bar on
 * every update. The hint bar is driven by OnUpdate. It picks the next quest condition, either from
 * the current daily quest slot or from the first accepted tutorial quest. When that condition
 * changes, HideAdditionalInfo collapses the bar and starts a delayed coroutine, which then calls
 * ShowAdditionalInfo to expand it with the new title. For training battles, a cancel box is
 * opened, and _sendStopCmd decides whether closing it sends a stop request. OnInitialize must run
 * before OnUpdate, because it assigns the child objects that OnUpdate uses.
 */
using UnityEngine;
using System.Collections;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Ratings;
using Heroes.Common.Operations;
using Heroes.Common.Balance;
using Heroes.Common.Game.Hero;
using Heroes.Common.Game.Map;
using System.Collections.Generic;
using Heroes.Common.NetworkFramework;
using System;
using Heroes.Common.Game;

public class GamePanel : Window
{
    /// <summary>
    /// Level reported by the last hero level-up event. A nonzero value means a popup is pending;
    /// OnUpdate shows it once a map window is active and then resets the value to 0.
    /// </summary>
    private int _newHeroLevel;
    /// <summary>
    /// Hint bar that is animated with Expand and Collapse and whose QuestsText child shows the
    /// current condition title.
    /// </summary>
    private GameObject _tutorialParent;
    /// <summary>
    /// Made visible by GetNextQuestCondition when an accepted tutorial quest exists.
    /// </summary>
    private GameObject _tutorialSlot;
    private GameObject _gameEventsParent;
    private GameObject _findEnemyButton;
    private GameObject _shopButton;
    private GameObject _gamblingGameSlot;
    private GameObject _giftsButton;
    private GameObject _rightPanel;

    /// <summary>
    /// Starts as true so the first ShowAdditionalInfo can expand the bar. HideAdditionalInfo and
    /// ShowAdditionalInfo each flip this flag, so each animation plays only when the state actually
    /// changes.
    /// </summary>
    private bool _infoHidden = true;

    /// <summary>
    /// Handle of the pending delayed show. It is kept so that a new hide can restart the timer
    /// instead of stacking a second coroutine.
    /// </summary>
    private Coroutine _autoShowCoroutine;

    /// <summary>
    /// Для того, чтобы спрятать и снова показать таскбар
    /// </summary>
    private QuestCondition _lastCondition;
    /// <summary>
    /// Condition chosen in OnUpdate. It is compared by reference with _lastCondition to detect a
    /// change of hint.
    /// </summary>
    private QuestCondition _nextCondition;

    /// <summary>
    /// Слот ежедневного задания. Если его нужно показать
    /// </summary>
    private int _dailyQuestSlotToShow = -1;

    // Для того, чтобы в случае если отменяется поиск, то отменять послещующие обмены по сети и не закрывать машину состояний
    private bool _sendStopCmd = false;

    /// <summary>
    /// Search box that is currently open. OnlineBattleLogic_OnStateChanged closes it and clears
    /// this field when a battle is approved or an error arrives; the check there relies on Unity's
    /// object-to-bool conversion.
    /// </summary>
    private OkMessageBox _enemySearchWnd;

    public GamePanel()
    {
    }

    /// <summary>
    /// The window is built asynchronously, and the callback configures it. Run is called before
    /// Init, as with the other windows opened here.
    /// </summary>
    public void OpenHeroWindow()
    {
        GameManager.WindowManager.Create<HeroWindow>("Windows/HeroWindow", (wnd) =>
        {
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();
            wnd.Init();
        });
    }

    /// <summary>
    /// onSuccess is invoked only inside the creation callback, after Run and Init, so a caller can
    /// rely on the window being open. The panel's own OnlineBattle button passes an empty action.
    /// </summary>
    public void OpenOnlineBattle(System.Action onSuccess)
    {
        GameManager.WindowManager.Create<OnlineBattleSearchWindow>("Windows/SearchOnlineBattleWindow", wnd =>
        {
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();
            wnd.Init();
            onSuccess();
        });
    }

    /// <summary>
    /// Opens a box that shows the local public profile id, with its button relabelled as cancel. It
    /// then asks the battle logic to wait for an opponent, and state changes are routed to
    /// OnlineBattleLogic_OnStateChanged.
    /// </summary>
    public void TrainingWaitForEnemy()
    {
        GameManager.WindowManager.Create<OkMessageBox>("Windows/TrainingCreateWindow", (wnd) =>
        {
            // Set before the request starts so that the player closing the box sends
            // StopSearchOnlineBattle. The state handler sets it to false once the search ends, so
            // a later close sends nothing.
            _sendStopCmd = true;
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();
            wnd.Text = GameManager.NetworkConnection.PublicProfile.Id.ToString();
            wnd.OkButtonText = GameEngine.Localization.GetTextForce("cancel");
            wnd.OnCloseEvent += (ok) =>
            {
                if (_sendStopCmd)
                    GameManager.NetworkConnection.OnlineBattleLogic.StopSearchOnlineBattle();
            };
            // Stored so the state handler can close this box when the battle is approved or fails.
            _enemySearchWnd = wnd;
            GameManager.NetworkConnection.OnlineBattleLogic.TrainingWaitForEnemy(OnlineBattleLogic_OnStateChanged);
        });
    }

    /// <summary>
    /// Uses the same flow as TrainingWaitForEnemy, but shows the generic box with a searching text
    /// and asks the logic to find the opponent with the given id.
    /// </summary>
    public void TrainingSearchForEnemy(long id)
    {
        GameManager.WindowManager.Create<OkMessageBox>("SystemWindows/OkMessageBox", (wnd) =>
        {
            _sendStopCmd = true;
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();
            wnd.Text = GameEngine.Localization.GetTextForce("searching_for_enemies");
            wnd.OkButtonText = GameEngine.Localization.GetTextForce("cancel");
            wnd.OnCloseEvent += (ok) =>
            {
                if (_sendStopCmd)
                    GameManager.NetworkConnection.OnlineBattleLogic.StopSearchOnlineBattle();
            };
            _enemySearchWnd = wnd;
            GameManager.NetworkConnection.OnlineBattleLogic.TrainingSearchForEnemyWithId(id, OnlineBattleLogic_OnStateChanged);
        });
    }

    /// <summary>
    /// Started on GameManager.Instance rather than on this window. It waits the given number of
    /// seconds and then tries to expand the hint bar.
    /// </summary>
    private IEnumerator AutoShowCoroutine(float time)
    {
        yield return new WaitForSeconds(time);
        ShowAdditionalInfo();
    }

    /// <summary>
    /// Moves _dailyQuestSlotToShow to the next slot, after the current one, whose quest is
    /// Accepted. Example with three slots, starting at -1: slot 0 is not accepted and slot 1 is, so
    /// the index stops at 1. The next call checks slot 2; if that one is not accepted, the index
    /// reaches 3, which equals Count, and is reset to -1. With no slots at all, the first increment
    /// gives 0, which equals Count, so the result is -1.
    /// </summary>
    private void UpdateDailyQuestToShow()
    {
        var manager = GameManager.NetworkConnection.PrivateProfile.DailyQuestManager;
        while (_dailyQuestSlotToShow < manager.Slots.Count)
        {
            _dailyQuestSlotToShow++;
            // Running past the last slot hands the hint back to the tutorial quest chosen in
            // OnUpdate. The following call starts again from slot 0.
            if (_dailyQuestSlotToShow == manager.Slots.Count)
            {
                _dailyQuestSlotToShow = -1;
                break;
            }

            var slot = manager.Slots[_dailyQuestSlotToShow];
            var data = Balance.QuestBalance.GetData(slot.QuestId);
            // Slots whose quest has no balance data, or whose quest is in any state other than
            // Accepted, are skipped.
            if (data != null && data.GetState(GameManager.NetworkConnection.QuestExecutionContext) == QuestState.Accepted)
                break;
        }
    }

    /// <summary>
    /// Advances to the next accepted daily quest and collapses the bar. The bar re-expands after 5
    /// seconds with the condition OnUpdate picks for the new slot.
    /// </summary>
    public void HideAndResetAdditionalInfo()
    {
        UpdateDailyQuestToShow();
        HideAdditionalInfo(5);
    }

    /// <summary>
    /// Restarts the show timer on every call, even when the bar is already hidden. OnUpdate calls
    /// this every frame while a tutorial is visible, so the bar stays collapsed until the given
    /// number of seconds after the tutorial closes.
    /// </summary>
    private void HideAdditionalInfo(float time = 5)
    {
        // Stopping the earlier coroutine leaves only one pending show at a time.
        if (_autoShowCoroutine != null)
            GameManager.Instance.StopCoroutine(_autoShowCoroutine);
        _autoShowCoroutine = GameManager.Instance.StartCoroutine(AutoShowCoroutine(time));

        if (_infoHidden == false)
        {
            _infoHidden = true;
            Utils.PlayAnimation(_tutorialParent, "Collapse");
        }
    }

    /// <summary>
    /// Does nothing if the bar is already expanded or no condition is chosen. For daily quests, the
    /// quest description replaces the condition title.
    /// </summary>
    public void ShowAdditionalInfo()
    {
        if (_infoHidden && _nextCondition != null)
        {
            _infoHidden = false;
            Utils.PlayAnimation(_tutorialParent, "Expand");
            var title = _nextCondition.GetTitleText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization);
            if (_nextCondition.QuestLogic.Quest.Tag == QuestTag.Daily)
                title = _nextCondition.QuestLogic.GetDescriptionText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization);
            Utils.SetText(_tutorialParent, "QuestsText", title);
        }
    }

    /// <summary>
    /// These buttons are assigned from the results of ApplyClickAction in OnInitialize. OnUpdate
    /// shows exactly one of CastleButton and TerritoryButton while a map window exists.
    /// </summary>
    public GameObject CastleButton
    {
        get;
        private set;
    }

    public GameObject TerritoryButton
    {
        get;
        private set;
    }

    public GameObject TutorButton
    {
        get;
        private set;
    }

    /// <summary>
    /// Finds the child objects and binds every button to the window it opens. It then subscribes to
    /// the battle-availability, hero-level and contract events, and performs the first contract and
    /// game-event refresh.
    /// </summary>
    protected override void OnInitialize()
    {
        base.OnInitialize();
        IgnoreGoBack = true;

        Layer = WindowLayers.GamePanel;

        _rightPanel = base.transform.ForceFindRec("RightPanel").gameObject;

        // The shop window is run without an Init call, unlike most of the windows here.
        _shopButton = gameObject.ApplyClickAction("Shop", () =>
        {
            GameManager.WindowManager.Create<ShopWindow>("Shop/Shop", (ShopWindow shopWnd) =>
            {
                shopWnd.IsDeleteOnStop = true;
                shopWnd.IsModal = true;
                shopWnd.Run();
            });
        });

        // OnUpdate controls this slot's visibility from gambling availability; the button inside
        // the slot opens the game window.
        _gamblingGameSlot = transform.ForceFindRec("GamblingGameSlot").gameObject;
        _gamblingGameSlot.ApplyClickAction("GamblingGame", () =>
        {
            GameManager.WindowManager.Create<GamblingGameWindow>("Windows/GamblingGameWindow", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init();
            });
        });

        // UpdateGameEventsButton hides this slot whenever the event list is empty.
        _gameEventsParent = transform.ForceFindRec("GameEventsSlot").gameObject;
        _gameEventsParent.ApplyClickAction("GameEvents", () =>
        {
            GameManager.WindowManager.Create<GameEventListWindow>("Windows/GameEventListWindow", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init();
            });
        });

        gameObject.ApplyClickAction("CreateBuilding", () =>
        {
            GameManager.WindowManager.Create<CreateBuildingWindow>("Windows/CreateBuildingWindow", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init();
            });
        });

        gameObject.ApplyClickAction("Hero", () => OpenHeroWindow());

        gameObject.ApplyClickAction("Achievements", () =>
        {
            // This window is created synchronously from a cached prefab rather than loaded by path
            // through a callback.
            var wnd = GameManager.WindowManager.Create<Achievements>(GameManager.CachedPrefabs.FindPrefab("Achievements"));
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();
        });

        // The returned button is kept so that a notifier counting finished tutorial and daily
        // quests can be attached to it.
        TutorButton = gameObject.ApplyClickAction("Tutorial", () =>
        {
            GameManager.WindowManager.Create<QuestsWindow>("Windows/QuestsWindow", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init(QuestTag.Tutorial);
            });
        });

        // The notifier is attached only if both the button and its Notifier child are found.
        if (TutorButton != null)
        {
            var notifier = TutorButton.transform.FindRec("Notifier");
            if (notifier != null)
            {
                var comp = notifier.gameObject.AddComponent<QuestsFinishedCountNotifier>();
                comp.Init(new List<QuestTag>()
                {
                    QuestTag.Tutorial,
                    QuestTag.Daily,
                });
            }
        }

        // These FindRec results are dereferenced without a check, so both children must exist in
        // the prefab.
        _tutorialParent = transform.FindRec("TutorialParent").gameObject;
        _tutorialSlot = transform.FindRec("TutorialSlot").gameObject;

        // Binds the Achievements button to open the quest list filtered to achievements. The
        // returned button receives a notifier that counts achievements only.
        var achievements = gameObject.ApplyClickAction("Achievements", () =>
        {
            GameManager.WindowManager.Create<QuestsWindow>("Windows/QuestsWindow", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init(QuestTag.Achievements);
            });
        });

        if (achievements != null)
        {
            var notifier = achievements.transform.FindRec("Notifier");
            if (notifier != null)
            {
                var comp = notifier.gameObject.AddComponent<QuestsFinishedCountNotifier>();
                comp.Init(new List<QuestTag>()
                {
                QuestTag.Achievements
                });
            }
        }

        gameObject.ApplyClickAction("BattleLogs", () =>
        {
            GameManager.WindowManager.Create<BattleLogWindow>("Windows/BattleLogWindow", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init();
            });
        });

        // The screen stays locked while the league table is requested. It is unlocked only inside
        // the response callback, after the window has been created and initialised with the
        // response.
        gameObject.ApplyClickAction("Ratings", () =>
        {
            GameManager.Instance.LockScreen();
            GameManager.NetworkConnection.CommonLogic.RequestMyLeagueTable((LeagueTable response) =>
            {
                GameManager.WindowManager.Create<LeagueWindow>("Windows/LeagueWindow", (wnd) =>
                {
                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.Run();
                    wnd.Init(response);
                    GameManager.Instance.UnlockScreen();
                });
            });
        });

        gameObject.ApplyClickAction("Settings", () =>
        {
            GameManager.WindowManager.Create<SettingsWindow>("Windows/SettingsWindow", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
            });
        });

        var chat = gameObject.ApplyClickAction("Chat", () =>
        {
            GameManager.WindowManager.Create<ChatWindow>("Windows/ChatWindow", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init();
            });
        });

        // A ClanData.Id of 0 is treated as having no clan, so the search window opens instead of
        // the clan window.
        var clan = gameObject.ApplyClickAction("Clan", () =>
        {
            if (GameManager.NetworkConnection.ClanLogic.ClanData.Id != 0)
            {
                GameManager.WindowManager.Create<ClanWindow>("Windows/ClanWindow", (wnd) =>
                {
                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.Run();
                    wnd.Init();
                });
            }
            else
            {
                GameManager.WindowManager.Create<SearchClanWindow>("Windows/SearchClanWindow", (wnd) =>
                {
                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.Run();
                    wnd.Init();
                });
            }
        });

        // The unread-count notifier is given a callback that subscribes its own handler to the
        // chat logic's total-unread event.
        var chatNotifier = chat.transform.FindRec("Notifier");
        if (chatNotifier != null)
        {
            var comp = chatNotifier.gameObject.AddComponent<UnreadChatMessageNotifier>();
            comp.InitByEvent((x) =>
            {
                GameManager.NetworkConnection.ChatLogic.OnUnreadTotalChatMessageCountChanged += x;
            });
        }

        // The OnlineBattleNotifier child of this button is toggled by the availability handler.
        _findEnemyButton = gameObject.ApplyClickAction("FindEnemy", () =>
        {
            GameManager.WindowManager.Create<AttackWindow>("Windows/AttackWindow", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init();
            });
        });

        GameManager.NetworkConnection.OnlineBattleLogic.OnlineBattleAvailabilityEventReceived += OnlineBattleLogic_OnlineBattleAvailabilityEventReceived;

        _giftsButton = gameObject.ApplyClickAction("GiftsButton", () =>
        {
            GameManager.WindowManager.Create<GiftsWindow>("Windows/GiftsWindow", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init();
            });
        });

        gameObject.ApplyClickAction("OnlineBattle", () =>
        {
            OpenOnlineBattle(() => { });
        });

        // Each map button opens the corresponding map from the profile's map manager, passing null
        // as the second argument.
        CastleButton = gameObject.ApplyClickAction("CastleButton", () =>
        {
            GameManager.GameModeSwitcher.OpenMap(GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap, null);
        });
        TerritoryButton = gameObject.ApplyClickAction("TerritoryButton", () =>
        {
            GameManager.GameModeSwitcher.OpenMap(GameManager.NetworkConnection.PrivateProfile.MapManager.TerritoryMap, null);
        });

        // The level is only stored here. The popup is deferred to OnUpdate until a map window is
        // visible and no tutorial is showing.
        GameManager.NetworkConnection.PrivateProfile.Hero.NewLevelEvent += Hero_NewLevelEvent;

        // The handler is subscribed for future activations and then replayed for contracts that
        // already exist, so every contract gets its finished and canceled handlers.
        GameManager.NetworkConnection.PrivateProfile.MapManager.OnContractActivated += MapManager_OnContractActivated;
        // The template icon object is hidden so it never appears as a real indicator.
        this.SetVisible("ContractIconPrefab", false);
        foreach (var netObj in GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.NetObjects)
        {
            var contract = netObj.GetComponent<ContractBase>();
            if (contract != null)
                MapManager_OnContractActivated(contract);
        }
        // This final refresh also covers the case where there are no contracts, which hides every
        // indicator panel.
        UpdateContractIndicators();

        UpdateGameEventsButton();
    }

    /// <summary>
    /// Shows the badge on FindEnemy whenever the event reports at least one player.
    /// </summary>
    private void OnlineBattleLogic_OnlineBattleAvailabilityEventReceived(OnlineBattleAvailabilityEvent arg)
    {
        _findEnemyButton.SetVisible("OnlineBattleNotifier", arg.PlayersCount > 0);
    }

    /// <summary>
    /// Copies the event list so that sorting does not reorder the logic's own list. Sorting by end
    /// time makes the first running event found the one that ends soonest. Example: at think time
    /// 40, events running until 100 and until 50 produce a shown time of 50 - 40 = 10. If no event
    /// is running, the button stays visible but its time text is hidden.
    /// </summary>
    private void UpdateGameEventsButton()
    {
        List<GameEventData> eventList = new List<GameEventData>(GameManager.NetworkConnection.GameEventsLogic.EventList);
        eventList.Sort((x, y) => { return x.EndTime.CompareTo(y.EndTime); });

        if (eventList.Count == 0)
        {
            _gameEventsParent.SetVisible(false);
            return;
        }
        else
        {
            _gameEventsParent.SetVisible(true);
        }

        foreach (GameEventData e in eventList)
        {
            // The start time is inclusive and the end time is exclusive, so an event disappears
            // from the timer exactly at EndTime.
            if (GameManager.NetworkConnection.CurrentThinkTime >= e.StartTime && GameManager.NetworkConnection.CurrentThinkTime < e.EndTime)
            {
                _gameEventsParent.SetVisible("TimeLeftText", true);
                _gameEventsParent.SetText("TimeLeftText", Utils.FormatTime(e.EndTime - GameManager.NetworkConnection.CurrentThinkTime));
                return;
            }
        }

        _gameEventsParent.SetVisible("TimeLeftText", false);
    }

    /// <summary>
    /// Only the latest level is kept, so several level-ups before the popup produce a single popup
    /// showing the last level.
    /// </summary>
    private void Hero_NewLevelEvent(Hero hero)
    {
        _newHeroLevel = hero.Level;
    }

    /// <summary>
    /// Called both for newly activated contracts and, from OnInitialize, for contracts already
    /// present.
    /// </summary>
    private void MapManager_OnContractActivated(ContractBase arg)
    {
        arg.OnFinishedEvent += OnContractChanged;
        arg.OnCanceledEvent += OnContractChanged;
        UpdateContractIndicators();
    }

    private void OnContractChanged(NetworkObject arg)
    {
        UpdateContractIndicators();
    }

    /// <summary>
    /// Groups the active contracts by type into the indicator panels named by the dictionary keys.
    /// Each panel holds up to ten children named Slot0 to Slot9, and each slot shows the contract
    /// whose SlotId equals its index. Panels with no contracts are hidden.
    /// </summary>
    private void UpdateContractIndicators()
    {
        var contracts = GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.FindComponents<ContractBase>();
        Dictionary<string, List<ContractBase>> templates = new Dictionary<string, List<ContractBase>>()
        {
            {"UpgradeBuildingComponent", new List<ContractBase>()},
            {"UpgradeUnitComponent1", new List<ContractBase>()},
            {"UpgradeUnitComponent2", new List<ContractBase>()},
            {"HireArmyComponent", new List<ContractBase>()}
        };
        foreach (var contract in contracts)
        {
            // Contracts of any other type keep the empty name and are ignored.
            string prefab = string.Empty;
            if (contract is UpgradeBuildingComponent)
            {
                prefab = "UpgradeBuildingComponent";
            }
            else if (contract is UpgradeUnitComponent)
            {
                // Every UpgradeUnitComponent is placed in the first unit-upgrade panel.
                prefab = "UpgradeUnitComponent1";
            }
            else if (contract is HireArmyComponent)
            {
                prefab = "HireArmyComponent";
            }

            if (!string.IsNullOrEmpty(prefab))
            {
                // If the panel for a found contract is missing, the method returns at once and
                // leaves all indicators as they were.
                var panelTransform = transform.FindRec(prefab);
                if (panelTransform == null)
                    return;

                templates[prefab].Add(contract);
            }
        }

        foreach (var iconName in templates.Keys)
        {
            var iconList = templates[iconName];
            if (iconList.Count > 0)
            {
                var panel = gameObject.SetVisible(iconName, true);

                int slotCount = 0;
                // The scan stops at the first missing SlotN or after ten slots, whichever comes
                // first.
                while (slotCount < 10)
                {
                    var slotTransform = panel.transform.FindRec("Slot" + slotCount);
                    if (slotTransform == null)
                        break;

                    // Find runs immediately, so the lambda sees the current slotCount. A slot with
                    // no matching contract is given a null contract and hidden.
                    var contract = iconList.Find(x => { return x.SlotId == slotCount; });
                    slotTransform.gameObject.RequireComponent<ContractIcon>().Init(contract);
                    slotTransform.gameObject.SetVisible(contract != null);
                    slotTransform.gameObject.SetVisible("FreeIcon", false);

                    slotCount++;
                }

                // When no contract occupies slot 0, Slot0 is shown anyway with its FreeIcon.
                // Example: a single contract in slot 1 gives Slot0 with FreeIcon, Slot1 with the
                // contract, and the remaining slots hidden.
                if (slotCount > 0)
                {
                    if (iconList.Find(x => { return x.SlotId == 0; }) == null)
                    {
                        var defSlot = panel.SetVisible("Slot0", true);
                        defSlot.SetVisible("FreeIcon", true);
                    }
                }
            }
            else
            {
                gameObject.SetVisible(iconName, false);
            }
        }
    }

    /// <summary>
    /// On approval or error, _sendStopCmd is cleared before the search box is stopped, so that
    /// closing the box no longer requests a stop. An error additionally opens a message box with
    /// the connection error text.
    /// </summary>
    private void OnlineBattleLogic_OnStateChanged(OnlineBattleStateEvent stateEvent)
    {
        if (stateEvent.State == OnlineBattleStateEvent.enState.BattleApproved
         || stateEvent.State == OnlineBattleStateEvent.enState.Error)
        {
            _sendStopCmd = false;
            if (_enemySearchWnd)
            {
                _enemySearchWnd.Stop();
                _enemySearchWnd = null;
            }
        }

        if (stateEvent.State == OnlineBattleStateEvent.enState.Error)
        {
            GameManager.WindowManager.Create<OkMessageBox>("SystemWindows/OkMessageBox", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Text = GameEngine.Localization.GetTextForce("training_battle_connect_error");
            });
        }
    }

    private void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Does nothing outside the in-game state. Otherwise it refreshes the badges, the pending level
    /// popup, the map buttons, the gambling and gifts buttons, and the hint bar.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (!GameManager.IsInGameState)
            return;

        UpdateShopSaleNotification();
        UpdateGameEventsButton();

        // The popup waits until no tutorial is visible and a MapWindow is active in the hierarchy.
        // The level is substituted for %level%, and the message is shown for 2 seconds.
        if (GameManager.TutorialManager.IsTutorialVisible == false && _newHeroLevel != 0)
        {
            bool mapWindowVisible = false;
            foreach (var wnd in GameManager.WindowManager.Windows)
            {
                if (wnd is MapWindow && wnd.gameObject.activeInHierarchy)
                {
                    mapWindowVisible = true;
                    break;
                }
            }
            if (mapWindowVisible)
            {
                GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification, GameEngine.Localization.GetTextForce("popup_message_new_hero_level").Replace("%level%", _newHeroLevel.ToString()), 2f);
                _newHeroLevel = 0;
            }
        }

        #region Castle / Territory buttons
        // While the castle map is open, the territory button is offered; for any other map, the
        // castle button is offered.
        if (GameManager.GameModeSwitcher.MapWindow != null)
        {
            if (GameManager.GameModeSwitcher.MapWindow.Map.MapData == GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap)
            {
                CastleButton.SetVisible(false);
                TerritoryButton.SetVisible(true);
            }
            else
            {
                CastleButton.SetVisible(true);
                TerritoryButton.SetVisible(false);
            }
        }
        #endregion

        // The gambling slot is shown when the game is available and either no game has been played
        // yet or a gambling event is active.
        if (Balance.GamblingGameBalance.IsGameAvailable(GameManager.NetworkConnection.PrivateProfile)
            && (GameManager.NetworkConnection.PrivateProfile.GamblingGamesPlayed == 0
            || GameManager.NetworkConnection.GameEventsLogic.IsGamblingGameEventActive()))
        {
            _gamblingGameSlot.SetVisible(true);
        }
        else
        {
            _gamblingGameSlot.SetVisible(false);
        }

        // The gifts button appears only when gifts exist, and its badge shows their count.
        int giftsCount = GameManager.NetworkConnection.PrivateProfile.Gifts.Count;
        if (giftsCount > 0)
        {
            _giftsButton.SetVisible(true);
            _giftsButton.SetText("NotifierText", giftsCount.ToString());
        }
        else
        {
            _giftsButton.SetVisible(false);
        }

        // tutorial
        if (_tutorialParent != null)
        {
            // The chosen daily slot is rechecked every frame. Once its quest is no longer
            // Accepted, the index drops to -1 and the tutorial condition takes over in the same
            // frame.
            if (_dailyQuestSlotToShow >= 0)
            {
                var manager = GameManager.NetworkConnection.PrivateProfile.DailyQuestManager;
                var slot = manager.Slots[_dailyQuestSlotToShow];
                var data = Balance.QuestBalance.GetData(slot.QuestId);
                if (data != null && data.GetState(GameManager.NetworkConnection.QuestExecutionContext) == QuestState.Accepted)
                {
                    _nextCondition = data.Logic.FinishCondition;
                }
                else
                {
                    _dailyQuestSlotToShow = -1;
                }
            }

            if (_dailyQuestSlotToShow == -1)
            {
                var result = GetNextQuestCondition();
                _nextCondition = result.Condition;
            }

            // A different condition collapses the bar, and the bar re-expands with the new title 2
            // seconds later.
            if (_lastCondition != _nextCondition)
            {
                HideAdditionalInfo(2);
                _lastCondition = _nextCondition;
            }
        }

        // Спрячем таскбар в обучении
        if (GameManager.TutorialManager.IsTutorialVisible)
        {
            HideAdditionalInfo(2);
        }

        UpdateButtons();
    }

    /// <summary>
    /// Hides the right panel while any MapSelectionGamePanel is among the window manager's windows.
    /// </summary>
    public void UpdateButtons()
    {
        bool hide = false;

        foreach (var window in WndManager.Windows)
        {
            if (window is MapSelectionGamePanel)
            {
                hide = true;
                break;
            }
        }

        _rightPanel.SetVisible(!hide);
    }

    #region Explicit classes
    /// <summary>
    /// Condition is null when no tutorial quest is accepted. HasNotClosedQuests is true when any
    /// tutorial quest can be completed.
    /// </summary>
    public struct NextConditionResult
    {
        public QuestCondition Condition;
        public bool HasNotClosedQuests;
    }
    #endregion

    /// <summary>
    /// Sorts a copy of all quests with QuestsWindow.SortOrder and takes the first accepted tutorial
    /// quest. Its finish condition becomes the result, or, for a batch, the first sub-condition
    /// that does not yet execute as true. This method also shows _tutorialSlot when such a quest
    /// exists; it does not hide the slot otherwise.
    /// </summary>
    public NextConditionResult GetNextQuestCondition()
    {
        // попробуем найти в активных не завершееные туториалы, если есть, то выбрать самый первый из них
        var result = new NextConditionResult();
        Quest firstNotFinished = null;
        var list = new List<Quest>(Balance.QuestBalance.Data);
        list.Sort(delegate (Quest left, Quest right)
        {
            return QuestsWindow.SortOrder(left, right);
        });
        foreach (var quest in list)
        {
            if (quest.Tag != QuestTag.Tutorial)
                continue;
            var state = quest.GetState(GameManager.NetworkConnection.QuestExecutionContext);

            if (state == QuestState.Accepted)
            {
                firstNotFinished = quest;
                break;
            }
        }

        // This pass uses the unsorted data, because it only sets a flag and order does not matter.
        foreach (var quest in Balance.QuestBalance.Data)
        {
            if (quest.Tag != QuestTag.Tutorial)
                continue;
            var state = quest.GetState(GameManager.NetworkConnection.QuestExecutionContext);

            if (state == QuestState.CanComplete)
            {
                result.HasNotClosedQuests = true;
            }
        }

        if (firstNotFinished != null)
        {
            _tutorialSlot.SetVisible(true);
            if (firstNotFinished.GetState(GameManager.NetworkConnection.QuestExecutionContext) == QuestState.Accepted)
            {
                var condition = firstNotFinished.Logic.FinishCondition;
                // Example: a batch of A (met), B (not met) and C (not met) yields B. If every
                // sub-condition is met, the batch itself is returned.
                if (condition is ConditionBatch)
                {
                    var batch = condition as ConditionBatch;
                    foreach (var c in batch.Conditions)
                    {
                        if (c.Execute(GameManager.NetworkConnection.QuestExecutionContext) == false)
                        {
                            condition = c;
                            break;
                        }
                    }
                }

                result.Condition = condition;
            }
        }
        return result;
    }

    /// <summary>
    /// Shows the shop badge with the number of sales returned by FindAvaiableSales(false), and
    /// hides the badge when that number is zero.
    /// </summary>
    private void UpdateShopSaleNotification()
    {
        var sales = ShopWindow.FindAvaiableSales(false);
        if (sales.Count > 0)
        {
            var notifierObj = _shopButton.SetVisible("Notifier", true);
            GameUtils.SetNotifierText(notifierObj, sales.Count);
        }
        else
        {
            _shopButton.SetVisible("Notifier", false);
        }
    }
}

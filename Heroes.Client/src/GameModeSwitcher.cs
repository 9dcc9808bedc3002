/*
 * Runs the client's top-level game flow: startup popups and tutorials, switching between map
 * windows, the enemy search and raid cycle, and the step-by-step quest tutorials.
 * OnApplicationStart stores the map window, creates the two game panels, reports battle-count
 * milestones, shows one pending popup and, on first launch, opens the territory map. Map changes
 * go through MakeTransition, which on low-memory devices covers the switch with a transition
 * screen while textures are unloaded and assets cleaned up. DoFindEnemy and DoReturnToMyMap are
 * coroutines that coordinate through _raidWindow and _isCancellingInProgress.
 * UpdateInConnnectedState shows at most one tutorial step per call.
 */
using System.Collections;
using System.Collections.Generic;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Balance.Skills;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Balance;

// ReSharper disable once CheckNamespace
public class GameModeSwitcher
{
    /// <summary>
    /// True while the game manager holds a loading screen. MakeTransition checks the same condition
    /// to skip its animated path.
    /// </summary>
    public bool IsSwitchingInProgress
    {
        get { return GameManager.Instance.LoadingScreen != null; }
    }

    /// <summary>
    /// Null until StartGamePanel's creation callback has run. UpdateInConnnectedState checks for
    /// this before showing any tutorial.
    /// </summary>
    public GamePanel GamePanel
    {
        get { return _gamePanel; }
    }

    public TopGamePanel TopGamePanel
    {
        get { return _topGamePanel; }
    }

    public MapWindow MapWindow
    {
        get { return _mapWindow; }
    }

    /// <summary>
    /// The search is passed as the callback to SquadWindow.EnsureArmyNotEmpty for the raid army.
    /// The screen is locked here, and DoFindEnemy unlocks it, either after the revenge lookup or
    /// once the search window is shown.
    /// </summary>
    public void FindEnemy(long revengeId, System.Action onSuccess)
    {
        SquadWindow.EnsureArmyNotEmpty(GameManager.NetworkConnection.PrivateProfile.GetArmyComponent<RaidArmyComponent>(), () =>
        {
            GameManager.Instance.LockScreen();
            GameManager.Instance.StartCoroutine(DoFindEnemy(revengeId, onSuccess));
        });
    }

    public void StartEnemyRaid()
    {
        // Returning to the player's own map is passed as the completion callback of the network
        // call.
        GameManager.NetworkConnection.StartEnemyRaid(() => { ReturnToMyMap(); } );
    }

    public void ReturnToMyMap()
    {
        // Runs as a coroutine so it shares its flags with a DoFindEnemy coroutine that may be
        // running.
        GameManager.Instance.StartCoroutine(DoReturnToMyMap());
    }

    /// <summary>
    /// Reports "battles_&lt;target&gt;" only when the count has reached the target. For example,
    /// battles 7 and target 5 reports "battles_5" and returns true, while target 10 returns false.
    /// </summary>
    public bool TryReportBattlesEvent(int battles, int target)
    {
        if (battles >= target)
        {
            GameEngine.ReportProgressEvent("battles_" + target);
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Must run before UpdateInConnnectedState and TryShowCartTutorial can find _mapWindow, the
    /// panels and the cached quests. Billing registration is guarded by a static flag, so it
    /// happens once per process even if this method is called again.
    /// </summary>
    public void OnApplicationStart(MapWindow mapWindow)
    {
        _mapWindow = mapWindow;

        if (!_billingInitialized)
        {
            GameEngine.PurchaseManager.Register();
            _billingInitialized = true;
        }
        
        PrivateProfile profile = GameManager.NetworkConnection.PrivateProfile;
        // Raids and online PvP battles count together. Each threshold is checked on its own,
        // highest first, so 12 battles reports battles_10, battles_5, battles_2 and battles_1.
        int battlesCount = profile.Counters.RaidCount + profile.Counters.OnlinePvpCount;
        TryReportBattlesEvent(battlesCount, 100);
        TryReportBattlesEvent(battlesCount, 30);
        TryReportBattlesEvent(battlesCount, 10);
        TryReportBattlesEvent(battlesCount, 5);
        TryReportBattlesEvent(battlesCount, 2);
        TryReportBattlesEvent(battlesCount, 1);

        // Quest balance entries are cached here for the tutorial checks in UpdateInConnnectedState
        // and TryShowCartTutorial.
        tutorial_daily_quests = Balance.QuestBalance.GetData("tutorial_daily_quests");
        tutorial_tutor_button = Balance.QuestBalance.GetData("tutorial_tutor_button");
        tutorial_collect_cart_1 = Balance.QuestBalance.GetData("tutorial_collect_cart_1");
        tutorial_collect_cart_2 = Balance.QuestBalance.GetData("tutorial_collect_cart_2");
        tutorial_hire_army = Balance.QuestBalance.GetData("tutorial_hire_army");
        tutorial_conquer_archers = Balance.QuestBalance.GetData("tutorial_conquer_archers");

        // The panels are requested before any popup, so the defence report or sale window opens
        // over them.
        StartGamePanel();
        
        UserProfileCounters counter = GameManager.NetworkConnection.PrivateProfile.Counters;
        // Unseen defence notifications take precedence over sales. The notification count is used
        // as the number of defence logs to fetch from offset 0, and the screen stays locked until
        // the report window's creation callback unlocks it.
        if (counter.NotifyDefenceCount > 0)
        {
            GameManager.Instance.LockScreen();
            GameManager.NetworkConnection.CommonLogic.RequestBattleLogs(
                BattleLogListRequest.ListType.Defence, 0, counter.NotifyDefenceCount,
                response =>
                {
                    GameManager.WindowManager.Create<YouWereAttackedWindow>("Windows/YouWereAttackedWindow",
                        wnd =>
                        {
                            wnd.IsDeleteOnStop = true;
                            wnd.IsModal = true;
                            wnd.Run();
                            wnd.Init(response);
                            GameManager.Instance.UnlockScreen();
                        });
                });
        }
        else
        {
            // Among the sales that have a stored state whose NextShowTime has already passed, the
            // one with the earliest NextShowTime is chosen. For example, with times 10 and 20 and
            // a current think time of 30, the sale at 10 wins. saleTime is only compared once
            // foundSale is set, so its initial value never decides the choice.
            List<ShopData> sales = ShopWindow.FindAvaiableSales(true);
            ShopData foundSale = null;
            Heroes.Common.NetworkFramework.Time saleTime = new Heroes.Common.NetworkFramework.Time();
            foreach (ShopData sale in sales)
            {
                ShopItemState saleState;
                if (GameManager.NetworkConnection.PrivateProfile.ShopItems.TryGetValue(sale.GetId(), out saleState))
                {
                    if (saleState.NextShowTime < GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime)
                    {
                        if (foundSale == null || saleTime > saleState.NextShowTime)
                        {
                            foundSale = sale;
                            saleTime = saleState.NextShowTime;
                        }
                    }
                }
            }

            if (foundSale != null)
            {
                GameManager.WindowManager.Create<SaleWindow>("SaleWindow/SaleWindow", wnd =>
                {
                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.Run();
                    wnd.Init(foundSale, true);
                });
            }
        }

        // On first launch, the first zone on the territory map whose balance MapId is 0 is opened
        // in a PveMapWindow with PvE map state 0. If no such zone exists, nothing is shown.
        if (GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial))
        {
            Zone foundZone = null;
            foreach (NetworkObject obj in GameManager.NetworkConnection.PrivateProfile.MapManager.TerritoryMap.NetManager.NetObjects)
            {
                Zone zone = obj.GetComponent<Zone>();
                if (zone != null && zone.BalanceData.MapId == 0)
                {
                    foundZone = zone;
                    break;
                }
            }

            if (foundZone != null)
            {
                // OpenMap may complete asynchronously, and the PveMapWindow creation is requested
                // straight after it without waiting for the map.
                GameManager.GameModeSwitcher.OpenMap(GameManager.NetworkConnection.PrivateProfile.MapManager.TerritoryMap);
                GameManager.WindowManager.Create<PveMapWindow>("Windows/PveMapWindow", wnd =>
                {
                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.InitAndRun(foundZone, GameManager.NetworkConnection.PrivateProfile.PveMapsStates.GetPveMapState(0));
                });
            }
        }
        else
        {
            // Players signed in only by device get a warning that their progress could be lost.
            // The message stays for 5 seconds.
            if (GameManager.NetworkConnection.AuthProvider == AuthServiceProvider.Device)
            {
                GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification, GameEngine.Localization.GetTextForce("popup_message_progress_could_be_lost"), 5f);
            }
            
            // Reminds the player about unspent attack or defense skill points.
            if (GameManager.NetworkConnection.PrivateProfile.Hero.GetSkillPoints(SkillType.Attack) > 0
                || GameManager.NetworkConnection.PrivateProfile.Hero.GetSkillPoints(SkillType.Defense) > 0)
            {
                GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification, GameEngine.Localization.GetTextForce("popup_message_hero_has_skill_points"), 5f);
            }
        }

        // Donated units received after startup produce a popup naming the donor.
        GameManager.NetworkConnection.PrivateProfile.OnDonatedUnitReceived += PrivateProfile_OnDonatedUnitReceived;
    }

    private void PrivateProfile_OnDonatedUnitReceived(ApplyProfileDataEvent.UnitData arg)
    {
        // The donor's name is fetched first, then substituted for "%player%" in the localized unit
        // text.
        GameManager.NetworkConnection.RequestPlayerName(arg.PlayerId, GetPlayerNameRequest.PlayerInfoLevel.Basic, (info) =>
        {
            GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification, GameUtils.GetUnitText("popup_message_donated_unit_received", arg.Unit.BalanceData).Replace("%player%", info.Name), 2f);
        }, false);
    }

    /// <summary>
    /// Walks the whole subtree and adds every SpriteRenderer and Image sprite texture to
    /// _ignoreUnload, so UnloadTextures leaves them loaded. MakeTransition fills the set with the
    /// transition screen's textures for the duration of its unload step.
    /// </summary>
    private void IgnoreUnload(Transform tr)
    {
        SpriteRenderer renderer = tr.gameObject.GetComponent<SpriteRenderer>();
        if (renderer != null && renderer.sprite != null && renderer.sprite.texture != null)
        {
            _ignoreUnload.Add(renderer.sprite.texture);
        }

        Image image = tr.gameObject.GetComponent<Image>();
        if (image != null && image.sprite != null && image.sprite.texture != null)
        {
            _ignoreUnload.Add(image.sprite.texture);
        }

        for (int i = 0; i < tr.childCount; i++)
        {
            IgnoreUnload(tr.GetChild(i));
        }
    }

    /// <summary>
    /// Recursively calls Resources.UnloadAsset on every sprite texture in the subtree, from both
    /// SpriteRenderer and Image, unless it is in _ignoreUnload. Inactive children are visited as
    /// well.
    /// </summary>
    public void UnloadTextures(Transform tr)
    {
        SpriteRenderer renderer = tr.gameObject.GetComponent<SpriteRenderer>();
        if (renderer != null && renderer.sprite != null && renderer.sprite.texture != null)
        {
            if (!_ignoreUnload.Contains(renderer.sprite.texture))
            {
                Resources.UnloadAsset(renderer.sprite.texture);
            }
        }

        Image image = tr.gameObject.GetComponent<Image>();
        if (image != null && image.sprite != null && image.sprite.texture != null)
        {
            if (!_ignoreUnload.Contains(image.sprite.texture))
            {
                Resources.UnloadAsset(image.sprite.texture);
            }
        }

        for (int i = 0; i < tr.childCount; i++)
        {
            UnloadTextures(tr.GetChild(i));
        }
    }

    /// <summary>
    /// Turns each active object that has a sprite texture off and back on, so its components go
    /// through disable and enable again. Inactive objects are not toggled, but their children are
    /// still visited.
    /// </summary>
    public void LoadTextures(Transform tr)
    {
        Image image = tr.gameObject.GetComponent<Image>();
        SpriteRenderer renderer = tr.gameObject.GetComponent<SpriteRenderer>();
        if ((renderer != null && renderer.sprite != null && renderer.sprite.texture != null)
            || (image != null && image.sprite != null && image.sprite.texture != null))
        {
            if (tr.gameObject.activeSelf)
            {
                tr.gameObject.SetActive(false);
                tr.gameObject.SetActive(true);
            }
        }

        for (int i = 0; i < tr.childCount; i++)
        {
            LoadTextures(tr.GetChild(i));
        }
    }

    /// <summary>
    /// unloadFn and loadFn each receive a continuation that they must call when done, or the
    /// transition never finishes. Only one animated transition runs at a time: while _inTransition
    /// is set, further calls take the direct path.
    /// </summary>
    public void MakeTransition(System.Action<System.Action> unloadFn, System.Action<System.Action> loadFn)
    {
        // The direct path is used on devices that are not low-memory, during another transition,
        // or while a loading screen is shown.
        if (!GameEngine.Instance().IsLowMemoryDevice || _inTransition || GameManager.Instance.LoadingScreen != null)
        {
            // Loading runs first, and unloading runs only in load's continuation, so the new
            // content exists before the old is removed. Unload's own continuation is an empty
            // action.
            loadFn.Invoke(() => { unloadFn(() => { }); });
            return;
        }

        _inTransition = true;
        // The screen stays locked until the final step, two frames after loading has finished.
        GameManager.Instance.LockScreen();
        GameManager.WindowManager.Create<Window>("TransitionScreen/TransitionScreen", wnd =>
        {
            // Layer 45 keeps the transition screen above the windows being swapped.
            wnd.Layer = 45;
            wnd.IsDeleteOnStop = true;
            wnd.Run();
            // All of the work waits until the transition window reaches the Running state.
            wnd.StateChangedEvent += (oldState, newState) =>
            {
                if (newState == WindowState.Running)
                {
                    GameEngine.Instance().LowerFrameRate();

                    // The transition screen's own textures are protected before unloading, so it
                    // stays visible while everything else is unloaded.
                    IgnoreUnload(wnd.transform);
                    unloadFn.Invoke(() =>
                    {
                        // The protection only needs to last through unloadFn, so the set is
                        // emptied before cleanup and loading.
                        _ignoreUnload.Clear();
                        GameManager.Instance.StartCoroutine(CleanupCoroutine(() =>
                        {
                            loadFn.Invoke(() =>
                            {
                                GameEngine.Instance().RestoreFrameRate();
                                // Waiting two frames after loading gives the new content time to
                                // render before the transition screen is removed.
                                GameManager.Instance.StartCoroutine(SkipFrameCoroutine(() =>
                                {
                                    wnd.Stop();
                                    _inTransition = false;
                                    GameManager.Instance.UnlockScreen();
                                }));
                            });
                        }));
                    });
                }
            };
        });
    }

    /// <summary>
    /// If the requested map is already shown in _mapWindow, onFinished gets the existing window
    /// immediately and no transition happens.
    /// </summary>
    public void OpenMap(Heroes.Common.Game.Map.Map map, System.Action<MapWindow> onFinished = null)
    {
        if (_mapWindow != null && _mapWindow.Map.MapData == map)
        {
            if (onFinished != null)
            {
                onFinished(_mapWindow);
            }

            return;
        }

        // The old window is captured now because RunMapScene replaces _mapWindow during loading.
        // Under the direct path of MakeTransition, loading runs before this window is stopped.
        var oldWindow = _mapWindow;
        MakeTransition(finishUnloadFn =>
        {
            if (oldWindow != null)
            {
                oldWindow.Stop();
                oldWindow = null;
            }
            
            finishUnloadFn();
        }, finishTransitionFn =>
        {
            RunMapScene(map, result =>
            {
                // The transition is finished before onFinished runs, so callers see the new window
                // with the screen already unlocked.
                finishTransitionFn();
                if (onFinished != null)
                {
                    onFinished(result);
                }
            });
        });
    }

    /// <summary>
    /// Raises background loading priority, then waits until DestroyParent has no children left.
    /// After that it starts an unused-asset unload and waits, raising its priority each frame. The
    /// wait ends as soon as AllowUnload is false, even if the unload is still running. Priority is
    /// set back to Low before onFinished runs.
    /// </summary>
    public IEnumerator CleanupCoroutine(System.Action onFinished)
    {
        Application.backgroundLoadingPriority = ThreadPriority.High;
        while (GameEngine.DestroyParent.childCount > 0)
        {
            yield return new WaitForEndOfFrame();
        }

        GameEngine.Instance().UnloadUnusedAssets();
        while (GameEngine.Instance().AllowUnload && GameEngine.Instance().IsUnloadUnusedAssetsInProgress())
        {
            GameEngine.Instance().RaiseUnloadUnusedAssetsPriority();
            yield return new WaitForEndOfFrame();
        }
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        onFinished();
    }

    /// <summary>
    /// Waits for two end-of-frame points before calling onFinished.
    /// </summary>
    public IEnumerator SkipFrameCoroutine(System.Action onFinished)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        onFinished();
    }

    /// <summary>
    /// The castle map uses the castle scene, and every other map uses the default territory scene.
    /// The window prefab path is the scene name followed by "/Map".
    /// </summary>
    private void RunMapScene(Heroes.Common.Game.Map.Map map, System.Action<MapWindow> onFinished)
    {
        string mapSceneName = Balance.CommonBalance.DefaultTerritoryMap;
        if (map == GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap)
        {
            mapSceneName = Balance.CommonBalance.DefaultCastleMap;
        }

        SceneLoadManager.SetDontCache(mapSceneName);
        GameManager.WindowManager.Create<MapWindow>(mapSceneName + "/Map", wnd =>
        {
            wnd.IsDeleteOnStop = true;
            wnd.Run();

            // _mapWindow is set and initialised with the map before onFinished runs, so callbacks
            // can use the map right away.
            _mapWindow = wnd;
            _mapWindow.Map.Init(map);
            if (onFinished != null)
            {
                onFinished(_mapWindow);
            }

            // The castle hint appears once, on the first castle load during the initial tutorial.
            // Clearing the flag here also ends the initial-tutorial gating in
            // UpdateInConnnectedState.
            if (map == GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap && GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial))
            {
                GameManager.TutorialManager.ShowTutorial(new TutorDesc
                {
                    Message = GameEngine.Localization.GetTextForce("tutorial_castle_map"),
                    ClickType = TutorClickType.FinishOnAnyClick
                });

                GameManager.TutorialManager.SetShouldShowTutorial(TutorialId.Initial, false);
            }
        });
    }

    /// <summary>
    /// Every call returns without action unless a game panel exists, no battle is running, no
    /// tutorial is visible, the screen is unlocked, no sale, attack or battle window is open, the
    /// initial tutorial is done and a MapWindow is running. The branches below are checked in
    /// order, and only the first matching quest tutorial is considered per call.
    /// </summary>
    public void UpdateInConnnectedState()
    {
        if (_gamePanel != null
            && GameManager.NetworkConnection.BattleLogic == null
            && !GameManager.TutorialManager.IsTutorialVisible
            && !GameManager.Instance.IsScreenLocked)
        {
            Window dialog = GameManager.WindowManager.Windows.Find(x => x is SaleWindow || x is YouWereAttackedWindow || x is BattleWindow);
            if (dialog == null && !GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial))
            {
                MapWindow mapWindow = GameManager.WindowManager.Windows.Find(x => x is MapWindow) as MapWindow;
                if (mapWindow != null && mapWindow.State == WindowState.Running)
                {
                    // This branch needs a quest in the first daily slot and a clickable tutor
                    // button. The flag is never reset, so while this condition holds, later calls
                    // stop here and do nothing more.
                    if (GameManager.TutorialManager.ShouldShowQuestTutorial(tutorial_daily_quests)
                        && GameManager.NetworkConnection.PrivateProfile.DailyQuestManager.Slots[0].QuestId != 0
                        && GameManager.TutorialManager.IsClickable(_gamePanel.TutorButton))
                    {
                        if (!_dailyQuestTutorialStarted)
                        {
                            _dailyQuestTutorialStarted = true;
                            GameManager.Instance.StartCoroutine(DailyQuestTutorialCoroutine());
                        }
                    }
                    else if (GameManager.TutorialManager.ShouldShowQuestTutorial(tutorial_tutor_button))
                    {
                        GameManager.TutorialManager.ShowTutorial(new TutorDesc
                        {
                            Obj = GameManager.GameModeSwitcher.GamePanel.TutorButton,
                            Message = GameEngine.Localization.GetTextForce("tutorial_tutor_button"),
                            Arrow = "TL"
                        });
                    }
                    else if (TryShowCartTutorial(tutorial_collect_cart_1, TutorClickType.Default))
                    {
                    }
                    else if (TryShowCartTutorial(tutorial_collect_cart_2, TutorClickType.FinishOnAnyClickAndPassthroughToObj))
                    {
                    }
                    else if (GameManager.TutorialManager.ShouldShowQuestTutorial(tutorial_hire_army))
                    {
                        // Hiring is taught in two steps: with no MapSelectionGamePanel open, the
                        // hint points at the army camp model; once that panel is running, it
                        // points at its HireArmyButton.
                        Window wnd = GameManager.WindowManager.Windows.Find(x => x is MapSelectionGamePanel);
                        if (wnd == null)
                        {
                            GameObject camp = _mapWindow.Map.FindMapObject("hero_army_camp").GetComponent<TypeLevelVisualizer>().ModelObj;
                            if (GameManager.TutorialManager.IsClickable(camp.gameObject))
                            {
                                GameManager.TutorialManager.ShowTutorial(new TutorDesc {
                                    Obj = camp.gameObject,
                                    ClickType = TutorClickType.Default,
                                    Message = GameEngine.Localization.GetTextForce("tutorial_hire_army_1"),
                                    OnFinish = () => { }
                                });
                            }
                        }
                        else if (wnd.State == WindowState.Running)
                        {
                            GameObject button = wnd.transform.ForceFindRec("HireArmyButton").gameObject;

                            if (GameManager.TutorialManager.IsClickable(button))
                            {
                                GameManager.TutorialManager.ShowTutorial(new TutorDesc {
                                    Obj = button,
                                    ClickType = TutorClickType.Default,
                                    Message = GameEngine.Localization.GetTextForce("tutorial_hire_army_2"),
                                    OnFinish = () => { }
                                });
                            }
                        }
                    }
                    else if (GameManager.TutorialManager.ShouldShowQuestTutorial(tutorial_conquer_archers))
                    {
                        PrivateProfile profile = GameManager.NetworkConnection.PrivateProfile;
                        // If point_1 of PvE map 1 is already completed, this quest tutorial is
                        // marked shown without displaying anything.
                        if (profile.PveMapsStates.GetPveMapState(1).GetPointState(profile.PveMapsStates.GetPveMapState(1).BalanceData.GetData("point_1").GetId()) == PointState.Completed)
                        {
                            GameManager.TutorialManager.SetQuestTutorialShowed("tutorial_conquer_archers");
                        }
                        else if (profile.GetArmyComponent<RaidArmyComponent>().NetObject.GetComponent<HireArmyComponent>() == null
                                 && ArmyHelper.GetArmySize(profile.GetArmyComponent<RaidArmyComponent>().ArmyContainer) > 0)
                        {
                            // The ConquerArchers tutorial flag works as a step marker. Before it
                            // is set, the hint points at the territory button on the castle map,
                            // and finishing that hint sets the flag, which moves later calls on to
                            // the territory-map steps.
                            if (!GameManager.TutorialManager.ShouldShowTutorial(TutorialId.ConquerArchers))
                            {
                                if (_mapWindow.Map.MapData == GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap
                                    && GameManager.GameModeSwitcher.GamePanel != null
                                    && GameManager.TutorialManager.IsClickable(GameManager.GameModeSwitcher.GamePanel.TerritoryButton))
                                {
                                    GameManager.TutorialManager.ShowTutorial(new TutorDesc {
                                        Obj = GameManager.GameModeSwitcher.GamePanel.TerritoryButton,
                                        ClickType = TutorClickType.Default,
                                        Message = GameEngine.Localization.GetTextForce("tutorial_conquer_archers_1"),
                                        OnFinish = () =>
                                        {
                                            GameManager.TutorialManager.SetShouldShowTutorial(TutorialId.ConquerArchers, true);
                                        }
                                    });
                                }
                            }
                            else if (_mapWindow != null && _mapWindow.Map.MapData == GameManager.NetworkConnection.PrivateProfile.MapManager.TerritoryMap)
                            {
                                Window wnd = GameManager.WindowManager.Windows.Find(x => x is MapSelectionGamePanel);
                                if (wnd == null)
                                {
                                    // On the territory map, the hint points at the archers zone's
                                    // tutorial cloud. Once the selection panel is running, it
                                    // points at the panel's AttackButton.
                                    MapZone zone = _mapWindow.transform.ForceFindRec("archers").GetComponent<MapZone>();
                                    GameObject cloud = zone.transform.ForceFindRec("TutorialCloud").gameObject;
                                    if (GameManager.TutorialManager.IsClickable(cloud))
                                    {
                                        GameManager.TutorialManager.ShowTutorial(new TutorDesc
                                        {
                                            Obj = cloud,
                                            ClickType = TutorClickType.Default,
                                            Arrow = "TC2",
                                            CanClickCallback = (obj) =>
                                            {
                                                // Clicks are allowed on any object whose parent
                                                // chain includes the archers zone, the zone itself
                                                // included.
                                                Transform trans = obj.transform;
                                                while (trans != null)
                                                {
                                                    if (trans == zone.transform)
                                                    {
                                                        return true;
                                                    }

                                                    trans = trans.parent;
                                                }

                                                return false;
                                            },
                                            Message = GameEngine.Localization.GetTextForce("tutorial_conquer_archers_2"),
                                            OnFinish = () => { }
                                        });
                                    }
                                }
                                else if (wnd.State == WindowState.Running)
                                {
                                    GameObject button = wnd.transform.ForceFindRec("AttackButton").gameObject;
                                    if (GameManager.TutorialManager.IsClickable(button))
                                    {
                                        GameManager.TutorialManager.ShowTutorial(new TutorDesc {
                                            Obj = button,
                                            ClickType = TutorClickType.Default,
                                            Message = GameEngine.Localization.GetTextForce("tutorial_conquer_archers_3"),
                                            OnFinish = () => { }
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only acts on the castle map while the quest's tutorial is pending. It targets the first
    /// active cart visual and returns false when there is none or it is not clickable, so the
    /// caller moves on. The quest's edid serves both as the message key and as the name marked
    /// shown when the hint finishes.
    /// </summary>
    private bool TryShowCartTutorial(Quest quest, TutorClickType clickType)
    {
        if (_mapWindow.Map.MapData == GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap
            && GameManager.TutorialManager.ShouldShowQuestTutorial(quest))
        {
            ResourceCartManager cartManager = _mapWindow.Map.FindMapObject("CartManager").GetComponent<ResourceCartManager>();
            GameObject obj = null;
            foreach (ResourceCartManager.Node node in cartManager.Visuals)
            {
                if (node.Visual.gameObject.activeSelf)
                {
                    obj = node.Visual.gameObject;
                    break;
                }
            }

            if (obj == null)
            {
                return false;
            }

            if (!GameManager.TutorialManager.IsClickable(obj))
            {
                return false;
            }
            
            GameManager.TutorialManager.ShowTutorial(new TutorDesc {
                Obj = obj,
                ClickType = clickType,
                Message = GameEngine.Localization.GetTextForce(quest.GetEdid()),
                Arrow = "BL",
                OnFinish = () =>
                {
                    GameManager.TutorialManager.SetQuestTutorialShowed(quest.GetEdid());
                }
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs the daily-quest tutorial as four steps, each waiting for the previous hint to close.
    /// The quest is marked shown right after the last message is displayed, without waiting for it
    /// to close.
    /// </summary>
    private IEnumerator DailyQuestTutorialCoroutine()
    {
        GameManager.TutorialManager.ShowTutorial(new TutorDesc
        {
            Obj = GameManager.GameModeSwitcher.GamePanel.TutorButton,
            Message = GameEngine.Localization.GetTextForce("tutorial_daily_quest_1"),
            Arrow = "TL"
        });
        QuestsWindow wnd = null;
        // Keeps waiting while the first hint is visible or no QuestsWindow is open, so it
        // continues only once both conditions are met.
        while (GameManager.TutorialManager.IsTutorialVisible || wnd == null)
        {
            wnd = (QuestsWindow)GameManager.WindowManager.Windows.Find(x => x is QuestsWindow);
            yield return new WaitForEndOfFrame();
        }
        
        GameManager.TutorialManager.ShowTutorial(new TutorDesc
        {
            Obj = wnd.Slots[0],
            ClickType = TutorClickType.FinishOnAnyClick,
            Message = GameEngine.Localization.GetTextForce("tutorial_daily_quest_2")
        });

        while (GameManager.TutorialManager.IsTutorialVisible)
        {
            yield return new WaitForEndOfFrame();
        }

        // Passing the click through lets the hint's click also press the skip button.
        GameManager.TutorialManager.ShowTutorial(new TutorDesc
        {
            Obj = wnd.Slots[0].transform.ForceFindRec("SkipDailyQuestButton").gameObject,
            ClickType = TutorClickType.FinishOnAnyClickAndPassthroughToObj,
            Message = GameEngine.Localization.GetTextForce("tutorial_daily_quest_3")
        });

        while (GameManager.TutorialManager.IsTutorialVisible)
        {
            yield return new WaitForEndOfFrame();
        }

        GameManager.TutorialManager.ShowTutorial(new TutorDesc
        {
            ClickType = TutorClickType.FinishOnAnyClick,
            Message = GameEngine.Localization.GetTextForce("tutorial_daily_quest_4")
        });
        
        GameManager.TutorialManager.SetQuestTutorialShowed("tutorial_daily_quests");
    }

    /// <summary>
    /// A nonzero revengeId searches for that specific player. Otherwise onSuccess runs before the
    /// search starts, and a search window is kept open while searching.
    /// </summary>
    private IEnumerator DoFindEnemy(long revengeId, System.Action onSuccess)
    {
        if (revengeId != 0)
        {
            // Any search or return-home cancellation already in progress must finish before a new
            // search is requested.
            while (GameManager.NetworkConnection.EnemySearchInProgress || _isCancellingInProgress)
            {
                yield return new WaitForEndOfFrame();
            }

            GameManager.NetworkConnection.SwitchToEnemyMapMode(revengeId);
            
            while (GameManager.NetworkConnection.EnemySearchInProgress)
            {
                yield return new WaitForEndOfFrame();
            }

            // onSuccess runs only when a raid was found, but the screen is unlocked in either
            // case.
            if (GameManager.NetworkConnection.EnemyRaid != null)
            {
                GameManager.NetworkConnection.StartEnemyRaid(() => { });
                onSuccess();
            }
            
            GameManager.Instance.UnlockScreen();
            yield break;
        }

        onSuccess();
        
        bool searchWindowShowed = false;
        bool searchWindowClosed = false;
        GameManager.WindowManager.Create<RaidSearchWindow>("Windows/RaidWindow", wnd =>
        {
            // A previous raid window is stopped before the new search window replaces it.
            if (_raidWindow)
            {
                _raidWindow.Stop();
            }

            _raidWindow = wnd;
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();
            wnd.Init();
            wnd.StateChangedEvent += (oldState, newState) =>
            {
                // Entering Idle or Disappear counts as the player closing the search window, which
                // decides below whether a result window is shown.
                if (newState == WindowState.Idle || newState == WindowState.Disappear)
                {
                    searchWindowClosed = true;
                }
            };
            GameManager.Instance.UnlockScreen();
            searchWindowShowed = true;
        });
        
        while (GameManager.NetworkConnection.EnemySearchInProgress || _isCancellingInProgress)
        {
            yield return new WaitForEndOfFrame();
        }

        GameManager.NetworkConnection.SwitchToEnemyMapMode(0);
        // Polling must not start before the window exists, since the loop below depends on
        // _raidWindow.
        while (!searchWindowShowed)
        {
            yield return new WaitForEndOfFrame();
        }

        // The search is repeated every EnemySearchPeriod seconds, for example every 2 seconds if
        // the period is 2, until a raid is found or _raidWindow is cleared, as DoReturnToMyMap
        // does. A new search is only requested when none is running.
        while (_raidWindow != null && GameManager.NetworkConnection.EnemyRaid == null)
        {
            if (!GameManager.NetworkConnection.EnemySearchInProgress)
            {
                GameManager.NetworkConnection.SwitchToEnemyMapMode(0);
            }

            yield return new WaitForSeconds((float)Balance.CommonBalance.EnemySearchPeriod);
        }

        // A result RaidWindow replaces the search window only if the player has not closed it.
        if (!searchWindowClosed)
        {
            GameManager.WindowManager.Create<RaidWindow>("Windows/RaidWindow", wnd =>
            {
                _raidWindow.Stop();
                _raidWindow = wnd;
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init();
            });
        }
    }

    private IEnumerator DoReturnToMyMap()
    {
        // The flag stays set until the server confirms the switch back, and DoFindEnemy waits on
        // it before starting a new search.
        _isCancellingInProgress = true;
        GameManager.NetworkConnection.SwitchToMyMapMode(() =>
        {
            _isCancellingInProgress = false;
        });

        if (_raidWindow)
        {
            // Clearing _raidWindow also ends DoFindEnemy's polling loop.
            _raidWindow.Stop();
            _raidWindow = null;
        }

        yield break;
    }
    
    /// <summary>
    /// Both panel fields are assigned inside the creation callbacks, so they stay null until those
    /// callbacks run.
    /// </summary>
    private void StartGamePanel()
    {
        GameManager.WindowManager.Create<GamePanel>("GamePanels/GamePanel", wnd =>
        {
            _gamePanel = wnd;
            _gamePanel.IsDeleteOnStop = true;
            _gamePanel.Run();
        }
            );
        GameManager.WindowManager.Create<TopGamePanel>("GamePanels/TopGamePanel", wnd =>
        {
            _topGamePanel = wnd;
            _topGamePanel.IsDeleteOnStop = true;
            _topGamePanel.Run();
        }
            );
    }

    private GamePanel _gamePanel;
    private readonly List<ISubscription> _subscriptions = new List<ISubscription>();
    private TopGamePanel _topGamePanel;
    /// <summary>
    /// The current raid window, either the search window or the result window, shared by
    /// DoFindEnemy and DoReturnToMyMap.
    /// </summary>
    private Window _raidWindow;
    /// <summary>
    /// Set while a return to the player's own map is waiting for server confirmation.
    /// </summary>
    private bool _isCancellingInProgress;
    private MapWindow _mapWindow;

    /// <summary>
    /// Prevents DailyQuestTutorialCoroutine from being started more than once by repeated update
    /// calls.
    /// </summary>
    private bool _dailyQuestTutorialStarted;
    /// <summary>
    /// Textures that UnloadTextures must skip. It is filled and cleared around the unload step of
    /// MakeTransition.
    /// </summary>
    private readonly HashSet<Texture> _ignoreUnload = new HashSet<Texture>();
    
    /// <summary>
    /// Set for the whole length of an animated transition.
    /// </summary>
    private bool _inTransition;
    
    private Quest _q1;
    
    /// <summary>
    /// Quest balance entries loaded in OnApplicationStart and checked by the tutorial logic.
    /// </summary>
    private Quest tutorial_daily_quests;
    private Quest tutorial_tutor_button;
    private Quest tutorial_collect_cart_1;
    private Quest tutorial_collect_cart_2;
    private Quest tutorial_hire_army;
    private Quest tutorial_conquer_archers;

    /// <summary>
    /// Static, so billing registration is shared across instances for the life of the process.
    /// </summary>
    private static bool _billingInitialized;
}

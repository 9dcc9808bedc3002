/*
 * Shows a Unity window where the player edits one army's squad by moving units from an unlimited
 * reserve into squad cells, then sends hire, cancel or force-finish requests through the
 * shared-operation protocol. Init builds the reserve from the profile's unit upgrades and clones
 * the army's current container into a draft, _newArmy, merging in any queued hire. It also wires
 * every button and hooks completion events. Each later edit changes only the draft until a request
 * is sent. UpdatePanels and UpdateArmyTexts then redraw the window from the draft, the current
 * container and any live HireArmyComponent, and OnUpdate calls UpdatePanels every frame so hire
 * progress keeps ticking.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using UnityEngine;
using PrivateProfile = Heroes.Common.Game.PrivateProfile;
using Time = Heroes.Common.NetworkFramework.Time;

public class SquadWindow : Window
{
    /// <summary>
    /// Army whose squad is being edited; Init replaces it whenever a tab is clicked.
    /// </summary>
    IArmy _army;
    /// <summary>
    /// Pool of units the player may drag into the squad, rebuilt from scratch by Init.
    /// </summary>
    ArmyReserve _reserve;
    /// <summary>
    /// Reserve view, looked up again and re-initialised by SetReservePanel on every category tab
    /// click.
    /// </summary>
    ArmyReservePanelScrollable _reservePanel;
    /// <summary>
    /// Squad view bound to the draft; later steps read the network id, capacity and last hired
    /// container through its ArmyInterface.
    /// </summary>
    ArmySquadPanel _squadPanel;
    /// <summary>
    /// Editable draft that is compared with _originalArmy to work out what must be hired or
    /// removed.
    /// </summary>
    ArmySquad _newArmy;
    /// <summary>
    /// Finish-now spend control; created with an empty price, its ToSpend is set by UpdatePanels
    /// while a hire is running.
    /// </summary>
    ItemSpendPanel _finishNowSpendPanel;

    /// <summary>
    /// Re-reads the container on every access, so it reflects changes made by executed operations;
    /// the as cast gives null when the container is not an ArmySquad.
    /// </summary>
    ArmySquad _originalArmy
    {
        get
        {
            return _army.GetArmyContainer() as ArmySquad;
        }
    }

    /// <summary>
    /// Checks an army before it is used and calls onSuccess only if it may proceed. A running hire
    /// leads to a modal offer to finish it with premium currency. Otherwise ValidateUseArmy
    /// decides, and its two known failures become error popups instead of a callback.
    /// </summary>
    public static void EnsureArmyNotEmpty(IArmy army, Action onSuccess)
    {
        var mapManager = GameManager.NetworkConnection.PrivateProfile.MapManager;
        HireArmyComponent hireArmyComponent;
        if (mapManager.NetManagerIndex.FindComponent<HireArmyComponent>(army.GetNetworkId(), out hireArmyComponent))
        {
            // The price is computed once, from the time left when the dialog opens, and the click
            // handler below checks that captured amount rather than a fresh one.
            var premiumCost = new ItemStorage(CurrencyItem.Premium, CurrencyItem.TimeToPremium(hireArmyComponent.GetTimeLeft())); 

            GameManager.WindowManager.Create<NotEnoughMoneyWindow>(
                "Windows/NotEnoughMoneyWindow",
                wnd =>
                    {
                        wnd.IsDeleteOnStop = true;
                        wnd.IsModal = true;
                        wnd.Run();

                        wnd.Title = GameEngine.Localization.GetTextForce("army_is_not_ready_title");
                        wnd.Message = GameEngine.Localization.GetTextForce("army_is_not_ready_text");
                        wnd.RequiredItems = premiumCost;

                        wnd.gameObject.ApplyClickAction("Action", () =>
                            {
                                // With enough currency, the component is looked up again because
                                // the hire may have finished while the dialog was open; in that
                                // case no request is sent but onSuccess still runs. Without enough
                                // currency the shop opens and onSuccess is not called.
                                bool isEnough = GameManager.NetworkConnection.PrivateProfile.Items.IsEnough(premiumCost);
                                if (isEnough)
                                {
                                    HireArmyComponent hrArmyComponent;
                                    if (GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.FindComponent(army.GetNetworkId(), out hrArmyComponent))
                                    {
                                        var op = new ForceFinishContractRequest
                                        {
                                            Id = army.GetNetworkId(),
                                            ComponentType = typeof (HireArmyComponent)
                                        };

                                        GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(op);
                                    }
                                    onSuccess();
                                }
                                else
                                {
                                    GameManager.WindowManager.Create<ShopWindow>(
                                        "Shop/Shop",
                                        shopWnd =>
                                            {
                                                shopWnd.IsDeleteOnStop = true;
                                                shopWnd.IsModal = true;
                                                shopWnd.Run();
                                            });
                                }
                                // The dialog closes in both branches, after the shop window has
                                // been requested.
                                wnd.Stop();
                            });
                    });
        }
        else
        {
            try
            {
                // ValidateUseArmy reports problems by throwing; only the empty and oversized
                // exceptions are caught here, so any other exception reaches the caller and
                // onSuccess is skipped.
                ArmyHelper.ValidateUseArmy(army);
                onSuccess();
            }
            catch (ArmyHelper.ArmyIsEmptyException)
            {
                GameManager.PopupMessages.ShowMessage(PopupMessageType.Error,
                                                      GameEngine.Localization.GetTextForce(
                                                          "popup_message_army_is_empty"), 2f);
            }
            catch (ArmyHelper.ArmyIsOversizedException)
            {
                GameManager.PopupMessages.ShowMessage(PopupMessageType.Error,
                                                      GameEngine.Localization.GetTextForce(
                                                          "popup_message_army_is_oversized"), 2f);
            }
        }
    }

    /// <summary>
    /// Turns on the tab toggle matching the army's runtime type; an army that is none of the three
    /// types leaves all toggles as they are.
    /// </summary>
    public void SetTab(IArmy army)
    {
        if (army is FortArmyComponent)
        {
            gameObject.SetToggleActive("FortArmyTab", true);
        }
        else if (army is RaidArmyComponent)
        {
            gameObject.SetToggleActive("RaidArmyTab", true);
        }
        else if (army is OnlineArmyComponent)
        {
            gameObject.SetToggleActive("OnlineArmyTab", true);
        }
    }

    /// <summary>
    /// Rebuilds all state for the given army: reserve, draft, squad panel, button handlers, event
    /// hooks and the optional tutorial. The order matters: _newArmy must exist before the squad
    /// panel is bound to it, and the panel must exist before UpdatePanels and UpdateArmyTexts read
    /// its ArmyInterface.
    /// </summary>
    void Init(IArmy army)
    {
        _army = army;
        // The title key comes from the lower-cased army type name, so ArmyType.Fort becomes
        // "army_type_fort".
        gameObject.SetTextId("Title", "army_type_" + army.GetArmyType().ToString().ToLowerInvariant());

        #region Creating our army and reserve

        // A new reserve on each call, so switching tabs never carries units over from another
        // army.
        _reserve = new ArmyReserve();

        var availableUnits = GameManager.NetworkConnection.PrivateProfile.GetAvailableUnitsUpgrades();
        var availableUnitBalanceData = new List<UnitBalanceData>();
        foreach (var availableUnit in availableUnits.Values)
        {
            availableUnitBalanceData.Add(availableUnit.UnitBalanceData);
        }
        // Sorting with GameUtils.SortOrder fixes the reserve order instead of leaving it to
        // dictionary enumeration.
        availableUnitBalanceData.Sort(GameUtils.SortOrder);

        // A unit enters the reserve only if it fits this army, has a non-zero build price and, if
        // premium, has an activation that has not yet expired.
        foreach (var unitBalanceData in availableUnitBalanceData)
        {
            var unit = new Unit(unitBalanceData);

            if (!ArmyHelper.CanPlaceUnitInArmy(army, unit))
            {
                continue;
            }

            if (unit.BalanceData.BuildPrice == null
                || unit.BalanceData.BuildPrice.IsZero())
            {
                continue;
            }

            //у этого юнита нет срока действия, или его срок окончен
            if (Balance.ShopBalance.IsPremiumUnit(unit.BalanceData.Type))
            {
                var actState = GameManager.NetworkConnection.PrivateProfile.UnitActivationStates.Find(x => x.UnitType == unit.BalanceData.Type);

                // A missing activation record counts the same as an expired one; expiry equal to
                // the current think time is already expired.
                if (actState == null || actState.ExpirationTime <= GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime)
                {
                    continue;
                }
            }

            // Both counts act as unlimited stock; locked units get one less than unlocked ones, so
            // the two cases stay distinguishable by count.
            if (!availableUnits[unitBalanceData.Type].Unlocked)
            {
                _reserve.AddUnitToArmy(unit, Int32.MaxValue-1);
            }
            else
            {
                _reserve.AddUnitToArmy(unit, Int32.MaxValue);
            }
        }
        #endregion

        #region Initialize window components

        //нажатия на табы
        gameObject.ApplyClickAction("Units", () => { SetReservePanel(ArmySlotType.Small, false); });
        // Units and Weapons filter the reserve by Small and Big slots; Others shows Spell slots
        // and is the only tab that sets the activated filter.
        gameObject.ApplyClickAction("Weapons", () => { SetReservePanel(ArmySlotType.Big, false); });
        gameObject.ApplyClickAction("Others", () => { SetReservePanel(ArmySlotType.Spell, true); });

        gameObject.ApplyClickAction("CancelButton", () =>
            {
                // Cancels the queued hire, then resets the draft from the container, which is read
                // only after the request has been executed.
                var cancelHireOp = new CancelContractRequest
                {
                    Id = _squadPanel.ArmyInterface.GetNetworkId(),
                    ComponentType = typeof(HireArmyComponent)
                };
                
                GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(cancelHireOp);
                
                _newArmy.CopyFrom(_originalArmy);
                UpdatePanels();
                UpdateArmyTexts();
            });
        gameObject.ApplyClickAction("ClearButton", () =>
            {
                // Copying from a new empty squad empties every draft cell while keeping the draft
                // object the panels are bound to.
                _newArmy.CopyFrom(new ArmySquad());
                UpdatePanels();
                UpdateArmyTexts();

                _squadPanel.SelectSuitableCell(_reservePanel.SlotTypeFilter);
            });
        gameObject.ApplyClickAction("RestoreButton", () =>
            {
                // Reverts the draft to the last hired composition, then FixArmyUpgrades adjusts it
                // to the player's current unit upgrades.
                var actualArmyContainer = _squadPanel.ArmyInterface.GetLastHiredArmyContainer();

                _newArmy.CopyFrom(actualArmyContainer);
                ArmyHelper.FixArmyUpgrades(GameManager.NetworkConnection.PrivateProfile.GetAvailableUnitsUpgrades(), _newArmy);
                
                UpdatePanels();
                UpdateArmyTexts();

                _squadPanel.SelectSuitableCell(_reservePanel.SlotTypeFilter);
            });
        gameObject.ApplyClickAction("ApplyButton", () =>
            {
                // Instant hire of the draft; this button is shown only when the instant price
                // contains no premium currency.
                var op = new HireArmyRequest
                {
                    ArmyComponent = _squadPanel.ArmyInterface.GetNetworkId(),
                    NewArmy = _newArmy,
                    Instant = true,
                };
                GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(op);
                
                UpdatePanels();
                UpdateArmyTexts();
            });
        // The empty ItemStorage is a placeholder price that UpdatePanels replaces while a hire is
        // in progress.
        this._finishNowSpendPanel = gameObject.ApplyItemSpendAction(
            "FinishNowButton",
            new ItemStorage(),
            () =>
            {
                var op = new ForceFinishContractRequest
                {
                    Id = _squadPanel.ArmyInterface.GetNetworkId(),
                    ComponentType = typeof(HireArmyComponent),
                };
                GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(op);
                UpdatePanels();
                UpdateArmyTexts();
            });
        #endregion

        // Cloning keeps edits off the real container until a hire request is sent.
        _newArmy = _originalArmy.Clone();
        ArmyHelper.FixArmyUpgrades(availableUnits, _newArmy);

        HireArmyComponent hireComp;
        // Merges a queued hire into the draft cell by cell. A queued stack is added to an empty
        // draft cell or to one holding the same item, so 3 of A plus 2 queued A gives 5 of A. If
        // the draft cell holds a different item, that cell keeps its draft contents.
        if (GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.FindComponent(army.GetNetworkId(), out hireComp))
        {
            for (int i = 0; i < hireComp.ArmyToHire.CellsCount; ++i)
            {
                BuildQueueElem toHire = hireComp.ArmyToHire.GetCellData(i);
                if (toHire.Count > 0)
                {
                    BuildQueueElem oldElem = _newArmy.GetCellData(i);

                    if (oldElem.Count > 0 && oldElem.Item != toHire.Item)
                    {
                        continue;
                    }

                    _newArmy.SetCellData(i, new BuildQueueElem
                        {
                            Item = toHire.Item,
                            Count = oldElem.Count + toHire.Count
                        });
                }
            }
        }

        #region Начальные установки
        //создаем панель слота
        _squadPanel = Extensions.FindRec(this.transform, "SquadPanel").gameObject.RequireComponent<ArmySquadPanel>();
        // The panel shows the draft itself, so drag-and-drop edits go straight into _newArmy.
        _squadPanel.Init(_newArmy);
        _squadPanel.InitDragAndDrop(new ReplacedArmyInterface(army, _newArmy));
        // Removing before adding keeps a single subscription when Init runs again on the same
        // panel.
        _squadPanel.OnArmyChanged -= _squadPanel_OnArmyChanged;
        _squadPanel.OnArmyChanged += _squadPanel_OnArmyChanged;

        foreach (ArmyCell cell in _squadPanel.Cells)
        {
            // A per-cell copy captured by the lambda, so each click handler selects its own cell.
            ArmyCell pinnedArmyCell = cell;
            pinnedArmyCell.gameObject.ApplyClickAction(() =>
            {
                pinnedArmyCell.ParentArmyPanel.SelectCell(pinnedArmyCell);
            });
        }
        // Starts on the Units tab.
        gameObject.SetToggleActive("Units", true);
        UpdatePanels();
        UpdateArmyTexts();

        // Refreshes the window when a hire that is already running completes.
        AttachOnFinishedEvent();

        // Every network object carrying an UpgradeUnitComponent is hooked, so upgrades finishing
        // while the window is open are applied to the draft and the reserve too.
        foreach (NetworkObject netObject in GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.NetObjects)
        {
            var upgradeUnit = netObject.GetComponent<UpgradeUnitComponent>();
            if (upgradeUnit != null)
            {
                upgradeUnit.OnUpgradeFinishedEvent += UpgradeUnitComponent_OnUpgradeFinishedEvent;
            }
        }

        #endregion


        // Tutorial chain: an intro message, then five taps on the first reserve cell, then a
        // pointer at HireButton, then one at FinishNowButton that lets the click pass through.
        if (GameManager.TutorialManager.ShouldShowQuestTutorial("tutorial_hire_army"))
        {
            GameManager.TutorialManager.ShowTutorial(new TutorDesc
                                                     {
                                                         ClickType = TutorClickType.FinishOnAnyClick,
                                                         Message = GameEngine.Localization.GetTextForce("tutorial_hire_army_3"),
                                                         OnFinish = () =>
                                                                    ShowTapUnitTutorial(0,
                                                                                        () =>
                                                                                        GameManager.TutorialManager.
                                                                                            ShowTutorial(
                                                                                                new TutorDesc
                                                                                                {
                                                                                                    Obj =
                                                                                                        this.transform.
                                                                                                        ForceFindRec(
                                                                                                            "HireButton").
                                                                                                        gameObject,
                                                                                                    ClickType =
                                                                                                        TutorClickType.
                                                                                                            Default,
                                                                                                    Message =
                                                                                                        GameEngine.
                                                                                                            Localization.
                                                                                                            GetTextForce
                                                                                                            ("tutorial_hire_army_5"),
                                                                                                    OnFinish = () =>
                                                                                                               {
                                                                                                                   // The quest tutorial is marked as shown once the
                                                                                                                   // hire-button step finishes, before the last step
                                                                                                                   // appears.
                                                                                                                   GameManager.TutorialManager.SetQuestTutorialShowed("tutorial_hire_army");
                                                                                                                   GameManager.TutorialManager.ShowTutorial(
                                                                                                                       new TutorDesc
                                                                                                                       {
                                                                                                                           Obj =
                                                                                                                               this.transform.
                                                                                                                               ForceFindRec(
                                                                                                                                   "FinishNowButton")
                                                                                                                               .
                                                                                                                               gameObject,
                                                                                                                           ClickType =
                                                                                                                               TutorClickType
                                                                                                                               .
                                                                                                                               FinishOnAnyClickAndPassthroughToObj,
                                                                                                                           Message =
                                                                                                                               GameEngine
                                                                                                                               .
                                                                                                                               Localization
                                                                                                                               .
                                                                                                                               GetTextForce
                                                                                                                               ("tutorial_hire_army_6"),
                                                                                                                           OnFinish =
                                                                                                                               () => { }
                                                                                                                       });
                                                                                               }
                                                                                                }))

                                                     });
        }
    }

    /// <summary>
    /// Shows a tutorial pointer on the first reserve cell and calls itself on finish. Starting at
    /// count 0, it shows for counts 0 to 4, five prompts in all, and only the first has text. After
    /// the fifth, onFinished runs.
    /// </summary>
    void ShowTapUnitTutorial(int count, Action onFinished)
    {
        GameManager.TutorialManager.ShowTutorial(new TutorDesc
        {
            Obj = (this._reservePanel.FindArmyCell(0)).gameObject,
            ClickType = TutorClickType.Default,
            Message = count == 0 ? GameEngine.Localization.GetTextForce("tutorial_hire_army_4") : String.Empty,
            OnFinish = () =>
            {
                if (count < 4)
                {
                    ShowTapUnitTutorial(count + 1, onFinished);
                }
                else
                {
                    onFinished();
                }
            }
        });
    }

    /// <summary>
    /// After a drop, if the target cell was the selected one, selection moves to the next cell
    /// suitable for the reserve's current slot filter, so repeated reserve clicks keep filling new
    /// cells.
    /// </summary>
    void _squadPanel_OnArmyChanged(ArmyCell srcCell, ArmyCell destCell, int count)
    {   
        if (destCell == destCell.ParentArmyPanel.SelectedCell)
        {
            destCell.ParentArmyPanel.SelectSuitableCell(_reservePanel.SlotTypeFilter);
        }
        UpdateArmyTexts();
    }

    /// <summary>
    /// Applies a finished upgrade to the current container, the draft and the reserve together, so
    /// comparisons between them stay consistent.
    /// </summary>
    private void UpgradeUnitComponent_OnUpgradeFinishedEvent(UpgradeUnitComponent arg)
    {
        arg.UpgradeUnits(_originalArmy);
        arg.UpgradeUnits(_newArmy);
        arg.UpgradeUnits(_reserve);
    }

    /// <summary>
    /// Redraws size, diff-dependent cell styles, button states, hire time and prices from the
    /// draft. It also re-registers the HireButton and InstantButton handlers, so their prices
    /// always match the current draft.
    /// </summary>
    private void UpdateArmyTexts()
    {
        int currentArmySize = ArmyHelper.GetArmySize(_newArmy);
        int totalSize = _squadPanel.ArmyInterface.GetArmyCapacity();

        gameObject.SetText("ArmySizeText", GameEngine.Localization.GetTextForce("army_size")
            .Replace("%current%", currentArmySize.ToString())
            .Replace("%total%", totalSize.ToString()));

        // For example, 6 units out of capacity 10 gives progress 0.6; with capacity 0 the float
        // division yields infinity or NaN instead of throwing.
        gameObject.SetProgress("ArmySizeProgress", (float)currentArmySize / totalSize);

        ArmySquad armyToRemove;
        ArmySquad armyToHire;
        ItemStorage instantHirePrice;
               
        //вычисляем армии нужные для hire-операции
        HireArmyRequest.ComputeArmyToHire(_originalArmy, _newArmy, out armyToRemove, out armyToHire, out instantHirePrice);

        //покраска ячеек
        var availableUnits = GameManager.NetworkConnection.PrivateProfile.GetAvailableUnitsUpgrades();
        foreach (ArmyCell cell in _reservePanel.Cells)
        {
            // Each reserve cell is assumed to hold a Unit whose type is a key of the upgrades
            // dictionary.
            bool isUnitUnlocked = availableUnits[((Unit)cell.CellData.Item).BalanceData.Type].Unlocked;

            GameUtils.SetLockedStyle(cell.gameObject, "Icon", !isUnitUnlocked);
        }

        foreach (ArmyCell cell in _squadPanel.Cells)
        {
            BuildQueueElem unitToHireData = armyToHire.GetCellData(cell.CellId);

            // The Plus marker appears on cells that hold an item and have units queued for hire in
            // the computed diff.
            bool hiring = (cell.CellData.Item != null && unitToHireData.Count > 0);
            cell.gameObject.SetVisible("Plus", hiring);


            //покраска ячеек
            bool isUnitActive = true; //предполагаем что юнит в слоте определен

            // A cell is styled as locked only when the units it would hire are premium and their
            // activation is missing or expired; cells with nothing to hire stay unlocked.
            if (unitToHireData.Count > 0)
            {               
                var unitToHire = (Unit)unitToHireData.Item;
                if (Balance.ShopBalance.IsPremiumUnit(unitToHire.BalanceData.Type))
                {
                    var actState = GameManager.NetworkConnection.PrivateProfile.UnitActivationStates.Find(x => x.UnitType == unitToHire.BalanceData.Type);

                    if (actState == null || actState.ExpirationTime <= GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime)
                    {
                        isUnitActive = false;
                    }
                }

            }
            GameUtils.SetLockedStyle(cell.gameObject, "Icon", !isUnitActive);
            
        }


        // Restore is enabled only when the draft differs from the last hire, and Apply only when
        // it differs from the current container.
        gameObject.SetInteractable("RestoreButton", !_newArmy.IsEqual(_squadPanel.ArmyInterface.GetLastHiredArmyContainer()) );
        gameObject.SetInteractable("ApplyButton", !_newArmy.IsEqual(_originalArmy));

        gameObject.SetTextId("TimeLengthPrefixText", "hire_army_time_length");
        Time hireTime = new Time();
        var cost = new ItemStorage();
        {
            // Создание копии IArmy
            var netObject = GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.FindObject(_squadPanel.ArmyInterface.GetNetworkId());
            HireArmyComponent tmpHireArmyComponent = null;
            // Time and instant price come from a temporary HireArmyComponent initialised with the
            // diff. The finally block removes it even if Init or the price calculation throws, so
            // later HireArmyComponent lookups do not find a leftover component.
            try
            {
                tmpHireArmyComponent = netObject.AddComponent<HireArmyComponent>();
                tmpHireArmyComponent.Init(armyToHire);

                hireTime = tmpHireArmyComponent.GetTimeLeft();
                cost = HireArmyRequest.ComputeArmyInstantPrice(tmpHireArmyComponent);
            }
            finally
            {
                if (tmpHireArmyComponent != null)
                {
                    netObject.RemoveComponent(tmpHireArmyComponent);
                }
            }
        }
        if (_squadPanel.ArmyInterface.IsHireInstant())
        {
            gameObject.SetTextId("TimeLengthText", "instant");
        }
        else
        {
            // Non-instant armies show the formatted hire duration of the diff.
            gameObject.SetText("TimeLengthText", Utils.FormatTime(hireTime));
        }

        // The hire price is the hire price of the diff only, not of the whole draft.
        gameObject.ApplyItemSpendAction("HireButton",
            HireArmyComponent.ComputeHirePrice(armyToHire),
        () =>
            {
                // Returns true when hiring may go ahead without asking for this slot type. The
                // flag ends false only when free capacity remains and an empty draft cell of
                // slotType exists. Then the result is false if any unlocked unit uses that slot
                // type, and true otherwise. Example: capacity 10, size 7, an empty Small cell and
                // an unlocked Small unit give false.
                Func<ArmySlotType, bool> hireArmy = slotType =>
                    {
                        bool hasEmptySlots = true;
                        int armySize = _squadPanel.ArmyInterface.GetArmyCapacity() - ArmyHelper.GetArmySize(_newArmy);
                        if (armySize > 0)
                        {
                            //ищем доступные ячейки для юнитов этого типа
                            for (int i = 0; i < _newArmy.CellsCount; ++i)
                            {
                                if (_newArmy.GetCellData(i).Count == 0 && _newArmy.GetCellType(i) == slotType)
                                {
                                    hasEmptySlots = false;
                                }
                            }
                        }

                        if (!hasEmptySlots)
                        {
                            var availableUnits = GameManager.NetworkConnection.PrivateProfile.GetAvailableUnitsUpgrades();
                            foreach (KeyValuePair<string, PrivateProfile.UnitUpgrade> unit in availableUnits)
                            {
                                if (unit.Value.Unlocked)
                                {
                                    if (unit.Value.UnitBalanceData.SlotType == slotType)
                                    {
                                        //юнитов этого типа хватает для заполнения слотов
                                        return false;
                                    }
                                }
                            }
                            return true;
                        }
                        return true;
                    };

                // Sends a non-instant hire. A new hire creates a component to watch, so the
                // finished event is attached again. TempErrorException goes to the game's handler;
                // other exceptions propagate.
                Action onHireArmyRequested = () =>
                    {
                        try
                        {
                            var op = new HireArmyRequest
                            {
                                ArmyComponent = _squadPanel.ArmyInterface.GetNetworkId(),
                                NewArmy = _newArmy,
                                Instant = false,
                            };
                            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(op);

                            AttachOnFinishedEvent();
                            UpdatePanels();
                            UpdateArmyTexts();
                        }
                        catch (TempErrorException ex)
                        {
                            GameManager.Instance.HandleException(ex);
                        }
                    };

                // The && short-circuits, so Big slots are checked only if Small slots pass; any
                // failure asks for confirmation, and the hire is sent only on a yes.
                if (hireArmy(ArmySlotType.Small)//юнитов для слотов юнитов достаточно
                    && hireArmy(ArmySlotType.Big))//юнитов для слотов оружия достаточно
                {
                    onHireArmyRequested();
                }
                else
                {
                    GameManager.WindowManager.Create<YesNoMessageBox>(
                    "SystemWindows/YesNoMessageBox",
                    (msgBox) =>
                    {
                        msgBox.IsDeleteOnStop = true;
                        msgBox.IsModal = true;
                        msgBox.Run();
                        msgBox.Text = GameEngine.Localization.GetTextForce("ask_army_not_full");
                        msgBox.OnCloseEvent += (yes) =>
                        {
                            if (yes)
                            {
                                onHireArmyRequested();
                            }
                        };
                    }
                    );

                }
            });

        // Uses the instant price computed from the temporary component above.
        gameObject.ApplyItemSpendAction("InstantButton",
            cost,
            () =>
            {
                try
                {
                    var op = new HireArmyRequest
                    {
                        ArmyComponent = _squadPanel.ArmyInterface.GetNetworkId(),
                        NewArmy = _newArmy,
                        Instant = true,
                    };
                    GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(op);
                    UpdatePanels();
                    UpdateArmyTexts();
                }
                catch (TempErrorException ex)
                {
                    GameManager.Instance.HandleException(ex); 
                }
            });

        gameObject.ApplyClickAction("FinishNowAdsButton", () =>
            {
                // Nothing happens when no rewarded video is loaded.
                if (GameManager.Instance.IsRewardedVideoLoaded())
                {
                    // Sets the update stop time 300 seconds past the current time, taken from
                    // Environment.TickCount divided into whole seconds.
                    GameManager.Instance.SetUpdateStopTime(Time.FromSeconds(Environment.TickCount / 1000) + Time.FromSeconds(300));
                    GameManager.Instance.ShowRewardedVideo(reward =>
                        {
                            // The force-finish request is sent only when the video reports a
                            // reward; a null reward sends nothing.
                            if (reward != null)
                            {
                                var op = new ForceFinishContractRequest
                                {
                                    Id = _squadPanel.ArmyInterface.GetNetworkId(),
                                    ComponentType = typeof (HireArmyComponent),
                                    WithAds = true,
                                };

                                GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(op);

                                UpdatePanels();
                                UpdateArmyTexts();
                            }
                        });
                }
            });


        // Shows instantHirePrice from the diff computation in the RemovedArmyReward slot.
        gameObject.InstantiateFromPrefab("RemovedArmyReward", "ResourcePrefab", instantHirePrice);

        // With no premium cost, the instant buttons are disabled and HireButton is swapped for
        // ApplyButton, which sends an instant hire instead.
        var noPremiumLeft = cost.GetItemCount(CurrencyItem.Premium) == 0;
        gameObject.SetInteractable("InstantButton", !noPremiumLeft);
        gameObject.SetInteractable("InstantAdsButton", !noPremiumLeft);

        gameObject.SetVisible("HireButton", !noPremiumLeft);
        gameObject.SetVisible("ApplyButton", noPremiumLeft);
    }

    /// <summary>
    /// Rebinds the reserve view to the shared reserve with a new slot filter and rewires its cells.
    /// The reserve goes through FakeArmyInterface, so drags take units from the reserve view
    /// without touching any real army.
    /// </summary>
    void SetReservePanel(ArmySlotType slotType, bool activated)
    {
        _reservePanel = Extensions.FindRec(this.transform, "Reserve").gameObject.RequireComponent<ArmyReservePanelScrollable>();
        _reservePanel.gameObject.SetActive(true);

        _reservePanel.SlotTypeFilter = slotType;
        _reservePanel.ActivatedFilter = activated;
        _reservePanel.Init(_reserve);

        _reservePanel.InitDragAndDrop(new FakeArmyInterface(_reserve));

        foreach (ArmyCell cell in _reservePanel.Cells)
        {
            ArmyCell pinnedArmyCell = cell;
            pinnedArmyCell.gameObject.ApplyClickAction("InfoButton", () =>
            {
                // The cell's item is cast to Unit, as every reserve entry is built from a Unit in
                // Init.
                var unit = (Unit)pinnedArmyCell.CellData.Item;

                GameManager.WindowManager.Create<UnitInfoWindow>(
                    "Windows/UnitInfoWindow",
                    wnd =>
                    {
                        wnd.IsDeleteOnStop = true;
                        wnd.IsModal = true;
                        wnd.Run();

                        wnd.Init(unit.BalanceData, false, null, contract => { });
                        // Registers the opened info window with this window.
                        RegisterLink(wnd);
                    });
            });

            pinnedArmyCell.gameObject.ApplyClickAction(() =>
            {
                // Unity's bool conversion of the selected cell is false when no cell is selected.
                // Clicking a reserve cell then drops it into the selected squad cell as if dragged
                // and moves selection to the next suitable cell.
                if (_squadPanel.SelectedCell)
                {
                    ArmyPanel.OnDrop(pinnedArmyCell, _squadPanel.SelectedCell);

                    //ищем следующий подходящий пустой слот
                    _squadPanel.SelectSuitableCell(slotType);
                }
            });


        }

        //выбираем первый подходящий пустой слот
        _squadPanel.SelectSuitableCell(slotType);

        // Each tab switch refreshes panels and texts so the new filter's cells get their styles.
        UpdatePanels();
        UpdateArmyTexts();
    }

    /// <summary>
    /// Subscribes to completion of the hire running on the army, if one exists; it does nothing
    /// when no HireArmyComponent is found.
    /// </summary>
    void AttachOnFinishedEvent()
    {
        HireArmyComponent hireArmyComponent;
        if (GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.FindComponent(_squadPanel.ArmyInterface.GetNetworkId(),
            out hireArmyComponent))
        {
            hireArmyComponent.OnFinishedEvent += hireArmyComponent_OnFinishedEvent;
        }
    }

    /// <summary>
    /// When the hire completes, the component disappears from lookups and the window switches back
    /// to the editing layout.
    /// </summary>
    void hireArmyComponent_OnFinishedEvent(HireArmyComponent obj)
    {
        UpdatePanels();
        UpdateArmyTexts();
    }

    /// <summary>
    /// Chooses between the editing and in-progress layouts by whether a HireArmyComponent exists
    /// for the army. While a hire runs, drag-and-drop and Clear are disabled so the draft cannot
    /// change. The finish-now price is recomputed from the time left, and since OnUpdate calls this
    /// every frame, the price falls as the hire advances.
    /// </summary>
    void UpdatePanels()
    {
        HireArmyComponent hireArmyComponent;
        if (GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.FindComponent(_squadPanel.ArmyInterface.GetNetworkId(),
            out hireArmyComponent))
        {
            gameObject.SetVisible("HirePanel", false);
            gameObject.SetVisible("HireInProgressPanel", true);

            gameObject.SetProgress("HireProgress", hireArmyComponent.GetProgress());
            gameObject.SetText("HireProgressTime", Utils.FormatTime(hireArmyComponent.GetTimeLeft()));

            _finishNowSpendPanel.ToSpend = new ItemStorage(CurrencyItem.Premium, CurrencyItem.TimeToPremium(hireArmyComponent.GetTimeLeft()));

            _squadPanel.DragAndDropEnabled = false;
            _reservePanel.DragAndDropEnabled = false;
            gameObject.SetInteractable("ClearButton", false);
        }
        else
        {
            gameObject.SetVisible("HirePanel", true);
            gameObject.SetVisible("HireInProgressPanel", false);

            _squadPanel.DragAndDropEnabled = true;
            _reservePanel.DragAndDropEnabled = true;
            gameObject.SetInteractable("ClearButton", true);
        }

        gameObject.SetVisible("InstantButton", !_squadPanel.ArmyInterface.IsHireInstant());

        // Ads are offered only when an ad counter remains, a video is loaded and enough fort hires
        // have been made. TryGetValue leaves the count at 0 when there is no entry, and the fort
        // counter is used whichever army is shown. With a threshold of 3 and 2 fort hires, no ads
        // are offered.
        bool adsAvailable = GameManager.NetworkConnection.PrivateProfile.Counters.AdsAvailable > 0 && GameManager.Instance.IsRewardedVideoLoaded();
        int hireCount;
        GameManager.NetworkConnection.PrivateProfile.Counters.HireArmyCounters.TryGetValue(ArmyType.Fort, out hireCount);
        if (hireCount < Balance.CommonBalance.Economics.ArmyHireCountToEnableAds)
        {
            adsAvailable = false;
        }

        gameObject.SetVisible("FinishNowButton", !adsAvailable);
        gameObject.SetVisible("FinishNowAdsButton", adsAvailable);
    }

    /// <summary>
    /// Each tab click re-runs Init with that army component from the profile; the online tab is
    /// visible only when the arena is owned, as reported by IsMineWithZone.
    /// </summary>
    protected override void OnInitialize()
    {
        base.OnInitialize();

        gameObject.ApplyClickAction("FortArmyTab", () => Init(GameManager.NetworkConnection.PrivateProfile.GetArmyComponent<FortArmyComponent>()));
        gameObject.ApplyClickAction("RaidArmyTab", () => Init(GameManager.NetworkConnection.PrivateProfile.GetArmyComponent<RaidArmyComponent>()));
        gameObject.ApplyClickAction("OnlineArmyTab", () => Init(GameManager.NetworkConnection.PrivateProfile.GetArmyComponent<OnlineArmyComponent>()));

        var isArenaMine = GameManager.NetworkConnection.PrivateProfile.MapManager.Arena.GetComponent<OwnerComponent>().IsMineWithZone();
        gameObject.SetVisible("OnlineArmyTab", isArenaMine);
    }

    /// <summary>
    /// Dereferences _squadPanel, which only Init assigns, so Init must run before the first update.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();

        _squadPanel.UpdateSlotsAvailability();
        UpdatePanels();
    }
}

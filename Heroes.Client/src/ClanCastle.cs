/*
 * ClanCastle is the clan building on the map. Its selection panel takes one of two forms,
 * depending on whether the player's clan id is non-zero. Members get buttons to open the clan
 * window, inspect or drop donated units, and request help, plus a donated-units progress bar
 * refreshed on every panel update. Non-members get a button to search for a clan. Select records
 * which form it built, and Update compares that every frame with the current clan id, rebuilding
 * the panel through Deselect then Select when membership flips.
 */
using System;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using UnityEngine;
using Time = Heroes.Common.NetworkFramework.Time;

[ExecuteInEditMode]
public class ClanCastle : MapObjectComponent, ISelectable
{
    /// <summary>
    /// NotSelected means no panel is shown. The other two values record which form of the panel is
    /// currently built.
    /// </summary>
    enum PanelType { NotSelected, NotInClan, InClan }

    MapObject _mapObject;
    PanelType _selectionPanelType = PanelType.NotSelected;

    void Start()
    {
    }

    void Update()
    {
        // Example: the panel was built as NotInClan and the player then joins a clan, so the id
        // becomes non-zero. Deselect resets the type to NotSelected, and Select rebuilds the panel
        // as InClan.
        if(_selectionPanelType != PanelType.NotSelected)
        {
            // A clan id of 0 is treated as not being in a clan throughout this class.
            var clanId = GameManager.NetworkConnection.ClanLogic.ClanData.Id;
            if((clanId != 0 && _selectionPanelType == PanelType.NotInClan) ||
                (clanId == 0 && _selectionPanelType == PanelType.InClan))
            {
                Deselect();
                Select();
            }
        }
    }

    public override void OnMapObjectInitialized()
    {
        // This must run before Select or Deselect, since both reach the map through _mapObject.
        _mapObject = GetComponent<MapObject>();
        _mapObject.RequireNetComponent<TypeLevelComponent>();
        GetComponent<TypeLevelVisualizer>().InternalSelectReceiver = this;
    }

    /// <summary>
    /// The popup is anchored at the target's transform and registered as a child of parentWnd. It
    /// lists one button per donated-army cell, skipping cells with a count of 0. Each button shows
    /// the unit icon and an "x" count label, so 3 units read "x3". The buttons' click actions do
    /// nothing.
    /// </summary>
    void ShowDonateArmyPopup(Window parentWnd, GameObject target)
    {
        PopupWindow.Show(target.transform, "PopupWindows/ChooseUnitPopupWindow", "R", string.Empty,
            (wnd) =>
            {
                parentWnd.RegisterChild(wnd);
                var privateProfile = GameManager.NetworkConnection.PrivateProfile;
                var donatedArmy = privateProfile.DonatedArmyComponent.ArmyContainer;
                for(int cellId = 0; cellId < donatedArmy.CellsCount; cellId++)
                {
                    var cell = donatedArmy.GetCellData(cellId);
                    if(cell.Count == 0)
                    {
                        continue;
                    }
                    var unit = (Unit)cell.Item;
                    var unitBtn = wnd.AddButton(unit.ToString(), () =>
                    {
                    });
                    unitBtn.SetUnitIcon(unit, GameUtils.UnitIconType.Small);
                    unitBtn.SetVisible("DonatePanel", false);
                    unitBtn.SetVisible("UnitIconText", true);
                    unitBtn.SetText("UnitIconText", "x" + cell.Count);
                }
            });
    }

    public bool Select()
    {
        _mapObject.Map.CreateSelectionGamePanel((selectionGamePanel) =>
        {
            var cachedPrefabs = selectionGamePanel.GetComponent<CachedPrefabs>();
            GetComponent<TypeLevelVisualizer>().AddButtons(selectionGamePanel,
                () =>
                {
                    // The form is chosen once, when the panel is built. Later membership changes
                    // are caught by Update, not here.
                    if(GameManager.NetworkConnection.ClanLogic.ClanData.Id != 0)
                    {
                        _selectionPanelType = PanelType.InClan;

                        var clanButton = selectionGamePanel.AddButton("TextButtonPrefab",
                            () =>
                               GameManager.WindowManager.Create<ClanWindow>("Windows/ClanWindow",
                                   (wnd) =>
                                   {
                                       GetComponent<MapObject>().Map.AutoHideSelectionGamePanel(wnd);
                                       wnd.IsDeleteOnStop = true;
                                       wnd.IsModal = true;
                                       wnd.Run();
                                       wnd.Init();
                                   }));
                        clanButton.SetTextId("Text", "open");

                        // One prefab holds two sub-buttons. "InfoButton" opens the donated-units
                        // popup and "MainButton" asks the clan logic to drop donated units.
                        var showAndDropDonatedUnits = selectionGamePanel.AddButton("ButtonWithInfoPrefab", null);
                        // The variable is declared first so the click lambda can capture it. By
                        // the time a click runs, it holds the object returned by ApplyClickAction.
                        GameObject showDonatedUnitsButton = null;

                        showDonatedUnitsButton = showAndDropDonatedUnits.ApplyClickAction("InfoButton", () =>
                        {
                            ShowDonateArmyPopup(selectionGamePanel, showDonatedUnitsButton);
                        });
                        var dropDonatedUnitsButton = showAndDropDonatedUnits.ApplyClickAction("MainButton", () =>
                        {
                            GameManager.NetworkConnection.ClanLogic.DropDonatedUnits();
                        });
                        dropDonatedUnitsButton.SetTextId("Text", "drop_donated_units");

                        // This local is shared by closure between onArmyChanged, which sets it,
                        // and the OK handler, which reads it. The OK handler therefore sees the
                        // value from the most recent refresh.
                        var canRequestForFree = false;

                        // Clicking opens a modal input box with a localised prompt and placeholder
                        // text. The entered text becomes the help request message.
                        var requestHelpButton = selectionGamePanel.AddButton("TextWithDescButtonPrefab",
                           () =>
                           {
                               GameManager.WindowManager.Create<InputBox>("SystemWindows/InputBox", (wnd) =>
                               {
                                   wnd.IsDeleteOnStop = true;
                                   wnd.IsModal = true;
                                   wnd.Run();
                                   wnd.Text = GameEngine.Localization.GetTextForce("request_help_message");
                                   wnd.InputText = GameEngine.Localization.GetTextForce("request_help_placeholder");
                                   wnd.OnOkEvent += (text) =>
                                   {
                                       // A free request is sent directly. Otherwise a
                                       // NotEnoughMoneyWindow is shown whose "Action" control
                                       // spends DonateRequestCooldownPrice, then stops the window
                                       // and sends the same request. The completion callbacks are
                                       // empty.
                                       if(canRequestForFree)
                                       {
                                           GameManager.NetworkConnection.ClanLogic.CreateUnitsRequest(text, () =>
                                           {
                                           });
                                       }
                                       else
                                       {
                                           GameManager.WindowManager.Create<NotEnoughMoneyWindow>(
                                               "Windows/NotEnoughMoneyWindow",
                                               (warnWnd) =>
                                               {
                                                   warnWnd.IsDeleteOnStop = true;
                                                   warnWnd.IsModal = true;
                                                   warnWnd.Run();
                                                   warnWnd.Title = GameEngine.Localization.GetTextForce("request_help_paid_title");
                                                   warnWnd.Message = GameEngine.Localization.GetTextForce("request_help_paid_text");
                                                   warnWnd.gameObject.ApplyItemSpendAction("Action", Balance.CommonBalance.DonateRequestCooldownPrice, () =>
                                                   {
                                                       warnWnd.Stop();
                                                       GameManager.NetworkConnection.ClanLogic.CreateUnitsRequest(text, () =>
                                                       {
                                                       });
                                                   });
                                               });
                                       }
                                   };
                               });
                           });

                        // The DonatePanel section of the selection panel is made visible and
                        // reused for the progress bar.
                        var donatePanel = selectionGamePanel.gameObject.SetVisible("DonatePanel", true);
                        Action onArmyChanged = () =>
                        {
                            // The cap comes from the profile's clan castle balance data,
                            // DonateRequestSize. The current amount is the size of the profile's
                            // donated army.
                            var maximumDonatedUnits = GameManager.NetworkConnection.PrivateProfile.MapManager.ClanCastle
                                .GetComponent<TypeLevelComponent>().BalanceData.DonateRequestSize;
                            var donatedUnits = ArmyHelper.GetArmySize(GameManager.NetworkConnection.PrivateProfile.DonatedArmy);

                            // The float cast keeps the fraction: 6 of 20 donated gives 0.3, not 0.
                            // The label fills %count% with 6 and %total% with 20.
                            var progressIndicator = donatePanel.SetProgress("Progress",
                                (float)donatedUnits / maximumDonatedUnits);
                            var text = GameEngine.Localization.GetTextForce("donated_units_size")
                                .Replace("%count%", donatedUnits.ToString())
                                .Replace("%total%", maximumDonatedUnits.ToString());
                            progressIndicator.SetText("Text", text);
                            // Dropping and viewing donated units are only possible while at least
                            // one unit is donated.
                            dropDonatedUnitsButton.SetInteractable(donatedUnits > 0);
                            showDonatedUnitsButton.SetInteractable(donatedUnits > 0);
                            // This uses Unity's object truth test, so nothing further happens if
                            // the button object is gone.
                            if(requestHelpButton)
                            {
                                var clanLogic = GameManager.NetworkConnection.ClanLogic;
                                if(clanLogic.ClanData.Id != 0)
                                {
                                    // Requests are allowed while below the cap, so 20 of 20
                                    // disables the button. The request then starts as free.
                                    requestHelpButton.SetInteractable(donatedUnits < maximumDonatedUnits);
                                    canRequestForFree = true;
                                    var textToSet = GameEngine.Localization.GetTextForce("request_help");
                                    // When a previous request exists and its cooldown has time
                                    // left, the request becomes paid. The label then gets the
                                    // remaining time in parentheses after the localised
                                    // "request_help" text.
                                    if(clanLogic.Me.Data.DonateRequest != null)
                                    {
                                        Time timeLeft = clanLogic.GetTimeLeftToNextDonateRequest();
                                        if(timeLeft > Time.FromSeconds(0))
                                        {
                                            canRequestForFree = false;
                                            textToSet += string.Format(" ({0})", timeLeft.FormatTime());
                                        }
                                    }
                                    requestHelpButton.SetText("Text", textToSet);
                                }
                            }
                        };
                        // The refresh runs once now so the panel starts filled in. After that it
                        // runs on every UpdateEvent of the panel, which also keeps the cooldown
                        // label ticking.
                        onArmyChanged();
                        selectionGamePanel.UpdateEvent += onArmyChanged;
                    }
                    else
                    {
                        // The non-member form has a single button, which opens the clan search
                        // window.
                        _selectionPanelType = PanelType.NotInClan;

                        var clanButton = selectionGamePanel.AddButton("TextButtonPrefab",
                            () =>
                                GameManager.WindowManager.Create<SearchClanWindow>("Windows/SearchClanWindow",
                                    (wnd) =>
                                    {
                                        GetComponent<MapObject>().Map.AutoHideSelectionGamePanel(wnd);
                                        wnd.IsDeleteOnStop = true;
                                        wnd.IsModal = true;
                                        wnd.Run();
                                        wnd.Init();
                                    }));
                        clanButton.SetTextId("Text", "map_selection_panel/join_clan");
                    }
                });
            selectionGamePanel.Run();
        });
        return true;
    }

    public void Deselect()
    {
        _mapObject.Map.ResetSelectionGamePanel();
        // The type is cleared so Update stops comparing against the clan id until the next Select.
        _selectionPanelType = PanelType.NotSelected;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
}

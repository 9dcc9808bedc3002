/*
 * Fort is a map building that holds an army. It shows how full that army is and offers a squad
 * window to manage it. OnMapObjectInitialized ensures owner and type-level net components exist
 * and obtains the army through the virtual InitArmyNetComponent. It also ties model changes to
 * replaying a "Notify" animation and refreshing the fill indicator. Fullness is army size divided
 * by army capacity, where the size is taken from a matching hire-army component's final army when
 * one exists. Select offers either an attack button or the visualizer's buttons with a squad
 * button, an optional boost panel and a live army-size bar.
 */
using System;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using UnityEngine;

[ExecuteInEditMode]
public class Fort : MapObjectComponent, ISelectable
{
    protected MapObject _mapObject;
    protected IArmy _armyNetComponent;

    void Awake()
    {
    }

    void Update()
    {
    }

    public override void OnMapObjectInitialized()
    {
        _mapObject = GetComponent<MapObject>();
        _mapObject.RequireNetComponent<OwnerComponent>();
        _mapObject.RequireNetComponent<TypeLevelComponent>();
        // The army component must be obtained before OnModelChanged runs below, because the fill
        // calculation reads it.
        _armyNetComponent = InitArmyNetComponent();
        var typeLevelVisualizer = GetComponent<TypeLevelVisualizer>();
        typeLevelVisualizer.InternalSelectReceiver = this;
        typeLevelVisualizer.ModelChangedEvent += OnModelChanged;
        // This is called once directly so the current model gets its animation and icons without
        // waiting for a change event. The event argument is not used.
        OnModelChanged(null);
    }

    /// <summary>
    /// Subclasses override this to supply a different army component. The base version requires a
    /// FortArmyComponent.
    /// </summary>
    protected virtual IArmy InitArmyNetComponent()
    {
        return _mapObject.RequireNetComponent<FortArmyComponent>();
    }

    void OnModelChanged(EventArgs e)
    {
        var typeLevelVisualizer = GetComponent<TypeLevelVisualizer>();
        // Each model change restarts the "Notify" animation and sets it to loop.
        typeLevelVisualizer.ModelObj.PlayAnimation("Notify");
        typeLevelVisualizer.ModelObj.SetAnimationLoop("Notify", true);
        UpdateArmyIcons();
    }

    void UpdateArmyIcons()
    {
        // Outside game state neither the indicator nor the notifier is touched.
        if(!GameManager.IsInGameState)
        {
            return;
        }

        var progressIndicator = gameObject.RequireComponent<ResourceMineVisual>();
        // The indicator is given GetSize as a delegate, so it can read the current fill fraction
        // itself instead of a fixed value.
        progressIndicator.Init(GetSize);

        var size = GetSize();
        // The notifier shows while the army is under 90% full. With capacity 10, 8 units give 0.8
        // and the notifier shows, while 9 units give 0.9 and it hides.
        gameObject.SetVisible("Notifier", size < 0.9f);
    }

    static int GetArmySize(IArmy armyInterface)
    {
        ArmyContainerBase armyContainer = armyInterface.GetArmyContainer();

        HireArmyComponent hireArmy;
        // The lookup is by the army's network id. When a HireArmyComponent with that id exists,
        // its final army is measured instead of the raw container.
        if(GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.FindComponent(
            armyInterface.GetNetworkId(), out hireArmy))
        {
            armyContainer = hireArmy.GetFinalArmy();
        }
        var armySize = ArmyHelper.GetArmySize(armyContainer);
        return armySize;
    }

    float GetSize()
    {
        var armySize = GetArmySize(_armyNetComponent);
        var maxArmySize = _armyNetComponent.GetArmyCapacity();
        // The float cast keeps the fraction: 5 of 20 gives 0.25 rather than integer 0.
        return (float)armySize / maxArmySize;
    }

    /// <summary>
    /// The base fort has no boost text, so Select never adds a boost panel for it. Subclasses can
    /// override this to add one.
    /// </summary>
    protected virtual string GetBoostText()
    {
        return string.Empty;
    }

    public bool Select()
    {
        _mapObject.Map.CreateSelectionGamePanel((selectionGamePanel) =>
        {
            // When the attack button is added, none of the other buttons are. The panel is run in
            // either case.
            if(!PredefinedArmy.AddAttackButton(selectionGamePanel, _mapObject))
            {
                GetComponent<TypeLevelVisualizer>().AddButtons(selectionGamePanel,
                    () =>
                    {
                        var squadButton = selectionGamePanel.AddButton("TextButtonPrefab",
                            () => GameManager.WindowManager.Create<SquadWindow>("SquadWindow/SquadWindow",
                                (wnd) =>
                                {
                                    GetComponent<MapObject>().Map.AutoHideSelectionGamePanel(wnd);
                                    wnd.IsDeleteOnStop = true;
                                    wnd.IsModal = true;
                                    wnd.Run();
                                    // When the squad window goes back to Idle, the fill indicator
                                    // and notifier are recomputed from the possibly changed army.
                                    wnd.StateChangedEvent += (oldState, newState) =>
                                    {
                                        if(newState == WindowState.Idle)
                                        {
                                            UpdateArmyIcons();
                                        }
                                    };
                                    // The squad window opens on the tab for this fort's army
                                    // component.
                                    wnd.SetTab(_armyNetComponent);
                                }));
                        squadButton.name = "HireArmyButton";
                        // The label is chosen by runtime type, so a RaidArmyCamp shows the raid
                        // army text and every other fort shows the fort army text.
                        squadButton.SetTextId("Text", this is RaidArmyCamp ? "map_selection_panel/raid_army" : "map_selection_panel/fort_army");
                        
                        if(!string.IsNullOrEmpty(GetBoostText()))
                        {
                            GetComponent<TypeLevelVisualizer>().AddBoostPanel(selectionGamePanel, GetBoostText());
                        }

                        SetupArmySizeProgress(selectionGamePanel, _armyNetComponent);
                    });
            }
            selectionGamePanel.Run();
        });
        return true;
    }

    /// <summary>
    /// This is shared so other buildings can show the same bar. The refresh is subscribed to the
    /// army's OnArmyChanged and unsubscribed when the panel reaches Idle, so a closed panel stops
    /// receiving updates. It also runs once immediately to fill the bar.
    /// </summary>
    public static void SetupArmySizeProgress(MapSelectionGamePanel selectionGamePanel, IArmy armyInterface)
    {
        Action onArmyChanged = () =>
        {
            var donatePanel = selectionGamePanel.gameObject.SetVisible("DonatePanel", true);
            var armySize = GetArmySize(armyInterface);
            var maxArmySize = armyInterface.GetArmyCapacity();
            var progressIndicator = donatePanel.SetProgress("Progress",
                (float)armySize / maxArmySize);
            // The label fills %current% and %total% of the localised "army_size" template with the
            // army size and capacity.
            progressIndicator.SetText("Text",
                GameEngine.Localization.GetTextForce("army_size")
                    .Replace("%current%", armySize.ToString())
                    .Replace("%total%", maxArmySize.ToString()));
        };
        armyInterface.OnArmyChanged += onArmyChanged;
        selectionGamePanel.StateChangedEvent += (WindowState oldState, WindowState newState) =>
        {
            if(newState == WindowState.Idle)
            {
                armyInterface.OnArmyChanged -= onArmyChanged;
            }
        };
        onArmyChanged();
    }

    public void Deselect()
    {
        _mapObject.Map.ResetSelectionGamePanel();
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    class ArmyUpdater
    {
        public MapSelectionGamePanel Panel;

        void Update(IArmy army)
        {
        }
    }
}

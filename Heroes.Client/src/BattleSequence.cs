/*
 * Opens a battle sequence window from a map object's selection panel. Initialization requires the
 * type-level net component, caches the battle sequence net component, and makes this component the
 * visualizer's select receiver. Select builds the panel with an open button. That button creates a
 * modal window that is deleted on stop and hides the selection panel while it is open. The window
 * runs first and is then initialized with the cached component.
 */
using UnityEngine;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;

[ExecuteInEditMode]
public class BattleSequence : MapObjectComponent, ISelectable
{
    MapObject _mapObject;
    BattleSequenceComponent _battleSequenceComponent;

    void Start()
    {
    }

    void Update()
    {
    }

    public override void OnMapObjectInitialized()
    {
        _mapObject = GetComponent<MapObject>();
        _mapObject.RequireNetComponent<TypeLevelComponent>();
        _battleSequenceComponent = _mapObject.RequireNetComponent<BattleSequenceComponent>();
        GetComponent<TypeLevelVisualizer>().InternalSelectReceiver = this;
    }

    public bool Select()
    {
        _mapObject.Map.CreateSelectionGamePanel((selectionGamePanel) =>
        {
            var cachedPrefabs = selectionGamePanel.GetComponent<CachedPrefabs>();
            // While the building is being upgraded, only the empty panel appears with no open
            // button.
            if(GetComponent<TypeLevelVisualizer>().IsNotUpgrading())
            {
                var battleSequenceButton = selectionGamePanel.AddButton("TextButtonPrefab",
                    () =>
                        GameManager.WindowManager.Create<BattleSequenceRootWindow>(
                            "Windows/BattleSequenceRootWindow",
                            (wnd) =>
                            {
                                wnd.IsDeleteOnStop = true;
                                wnd.IsModal = true;
                                GetComponent<MapObject>().Map.AutoHideSelectionGamePanel(wnd);
                                wnd.Run();
                                // Init is passed the component cached at initialization, so the
                                // window reads the same instance this object required.
                                wnd.Init(_battleSequenceComponent);
                            }));
                // The title is set as literal text, unlike the localized text ids used for the
                // buttons on the other buildings' panels.
                battleSequenceButton.SetText("Title", "Open");
            }
            selectionGamePanel.Run();
        });
        return true;
    }

    /// <summary>
    /// Deselect resets the map's shared selection panel and keeps no selection state of its own.
    /// </summary>
    public void Deselect()
    {
        _mapObject.Map.ResetSelectionGamePanel();
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
}

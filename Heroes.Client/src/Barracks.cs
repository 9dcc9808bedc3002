/*
 * Shows a selection panel when a barracks map object is clicked. Initialization requires the owner
 * and type-level net components and makes this component the visualizer's select receiver, so a
 * click on the model reaches Select. Select builds and runs the panel, and Deselect resets the
 * map's shared selection panel.
 */
using UnityEngine;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;

[ExecuteInEditMode]
public class Barracks : MapObjectComponent, ISelectable
{
    MapObject _mapObject;
    MapObjectProgressIndicator _indicator;

    void Start()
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
        // Select and Deselect use the _mapObject set above, so they work only after this
        // initialization has run.
        GetComponent<TypeLevelVisualizer>().InternalSelectReceiver = this;
    }

    /// <summary>
    /// Both return paths report true, so selection always counts as handled.
    /// </summary>
    public bool Select()
    {
        _mapObject.Map.CreateSelectionGamePanel((selectionGamePanel) =>
        {
            var cachedPrefabs = selectionGamePanel.GetComponent<CachedPrefabs>();
            // When the predefined army's attack button is added, the usual type and level buttons
            // are left out.
            if(!PredefinedArmy.AddAttackButton(selectionGamePanel, _mapObject))
            {
                GetComponent<TypeLevelVisualizer>().AddButtons(selectionGamePanel,
                    () =>
                    {
                    });

                if(GetComponent<TypeLevelVisualizer>().IsNotUpgrading())
                {
                }
            }
            // Run is reached on both branches, so the panel also shows when only the attack button
            // was added.
            selectionGamePanel.Run();
        });
        return true;
    }

    public void Deselect()
    {
        _mapObject.Map.ResetSelectionGamePanel();
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
}

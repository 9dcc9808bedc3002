/*
 * Map component for the player's own castle. On initialization it marks the object as owned
 * locally, ensures type-level and storage network components, and routes type-level selection to
 * itself. Selecting opens a panel with the type-level buttons; deselecting clears it.
 */
using UnityEngine;

using Heroes.Common.NetworkFramework;
using Heroes.Common.Game.Map;

[ExecuteInEditMode] 
public class PlayersCastle : MapObjectComponent, ISelectable
{
    //---------------------------------------------------------------------------------
    MapObject _mapObject;
    //---------------------------------------------------------------------------------
    #region MonoBehaviour operations
    void Start()
    {
    }

    void Update()
    {
    }
    #endregion

    #region Methods
    public override void OnMapObjectInitialized()
    {
        _mapObject = GetComponent<MapObject>();
        // Ownership is set to the local player here rather than read.
        _mapObject.RequireNetComponent<OwnerComponent>().IsMine = true;
        _mapObject.RequireNetComponent<TypeLevelComponent>();
        _mapObject.RequireNetComponent<StorageComponent>();

        GetComponent<TypeLevelVisualizer>().InternalSelectReceiver = this;
    }
    #endregion

    #region ISelectable implementation
    public bool Select()
    {
        // _mapObject is set in OnMapObjectInitialized, so selection relies on that having run
        // first.
        _mapObject.Map.CreateSelectionGamePanel(
            (MapSelectionGamePanel selectionGamePanel) =>
            {
                GetComponent<TypeLevelVisualizer>().AddButtons(
                    selectionGamePanel, ()=>{});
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
        return this.transform.position;
    }
    #endregion
}

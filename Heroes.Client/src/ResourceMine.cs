/*
 * Map component for a resource mine: it requires owner, type-level and production network
 * components and handles collecting. While a collect indicator exists, selection becomes
 * collection; after a collect, new indicators are refused for 60 seconds of think time.
 * CollectResource is also used by ResourceCartManager. It clips the produced amount to free
 * storage and either sends a collect request or shows why nothing was collected. Without an
 * indicator, selecting opens a panel with the attack button or, for an owned mine, the type-level
 * buttons.
 */
using UnityEngine;

using Heroes.Common.NetworkFramework;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;

using Time = Heroes.Common.NetworkFramework.Time;

[ExecuteInEditMode] 
public class ResourceMine : MapObjectComponent, ISelectable
{
    //---------------------------------------------------------------------------------
    ResourceMineVisual _visual;
    ResourceProductionComponent _resProdNetComponent;
    Heroes.Common.NetworkFramework.Time _suppressIndicatorsUntilTime;
    GameObject _indicator;
    //---------------------------------------------------------------------------------
    public void RemoveIndicator()
    {
        if (_indicator)
            Utils.Destroy(_indicator);
    }

    public GameObject CreateIndicator(string resName, System.Action onClick)
    {

        // Returns null while the suppression time is later than the profile's current think time.
        if (_suppressIndicatorsUntilTime > GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime)
            return null;

        // Only one indicator exists at a time; an existing one is replaced.
        if (_indicator)
            Utils.Destroy(_indicator);

        _indicator = GetComponent<MapObject>().CreateIndicator(resName, onClick);

        return _indicator;
    }
    //---------------------------------------------------------------------------------
    #region UnityMethods
    void Start()
    {
    }

    void Update()
    {
        if (MapObject && _resProdNetComponent != null && !Application.isPlaying)
            return;
    }
    #endregion

    #region Methods
    public override void OnMapObjectInitialized()
    {
        base.OnMapObjectInitialized();

        MapObject.RequireNetComponent<OwnerComponent>();
        MapObject.RequireNetComponent<TypeLevelComponent>();
        _resProdNetComponent = MapObject.RequireNetComponent<ResourceProductionComponent>();

        TypeLevelVisualizer tlv = GetComponent<TypeLevelVisualizer>();
        tlv.InternalSelectReceiver = this;
    }

    void OnCollectClicked()
    {
        if (_resProdNetComponent.NetObject.GetComponent<OwnerComponent>().IsMine)
        {
            // New indicators are held back for 60 seconds, so one does not reappear right after
            // collecting.
            _suppressIndicatorsUntilTime = GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime + Time.FromSeconds(60);
            if (_indicator)
                RemoveIndicator();

            CollectResource(_resProdNetComponent);
        }
    }

    public static ItemStorage CollectResource(ResourceProductionComponent comp)
    {
        var amount = comp.Amount.Clone(); //clone amount to prevent notify invalidation on depositing

        var amount1 = amount.Clone();

        // Limit deposit by free space in Storage
        var freeStorageSpace = GameManager.NetworkConnection.PrivateProfile.Capacity.Clone();
        // Free space is capacity minus current items, and it can fall below zero when items
        // already exceed capacity.
        freeStorageSpace.Subtract(GameManager.NetworkConnection.PrivateProfile.Items);

        amount1.LimitToCapacity(freeStorageSpace);

        // Disable sending empty requests
        amount1.LowerLimit(0);

        // Three outcomes: a request with the clipped amount, an empty-mine message when nothing
        // was produced, or a storage-full message when the mine holds something but no space is
        // left.
        if (!amount1.IsZero())
        {
            var req = new CollectResourcesRequest();
            req.Id = comp.NetObject.NetId;
            req.Amount = amount1;
            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(req);
        }
        else if (amount.IsZero())
            GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_mine_is_empty"), 2.0f);
        else
            GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_storage_is_full"), 2.0f);

        // Returns the requested amount rather than the produced one; it is zero when nothing was
        // sent.
        return amount1;
    }
    #endregion 

    #region ISelectable implementation
    public bool Select()
    {
        // With an indicator showing, selection collects instead, and only a selection made by the
        // user triggers it; returning false leaves nothing selected.
        if (_indicator)
        {
            if (MapObject.Map.GetComponent<ObjectSelector>().IsSelectedByUser)
                OnCollectClicked();
            return false;
        }
        else
        {
            MapObject.Map.CreateSelectionGamePanel(
                (MapSelectionGamePanel selectionGamePanel) =>
                {
                    CachedPrefabs cache = selectionGamePanel.GetComponent<CachedPrefabs>();
                    // The attack button takes precedence: a mine not owned locally gets only the
                    // Attack button, and an owned mine gets the type-level buttons with a boost
                    // panel for resources.
                    if (!PredefinedArmy.AddAttackButton(selectionGamePanel, MapObject))
                    {
                        GetComponent<TypeLevelVisualizer>().AddButtons(
                            selectionGamePanel, ()=>
                            {
                                GetComponent<TypeLevelVisualizer>().AddBoostPanel(selectionGamePanel, "resources");
                            });
                    }
                    selectionGamePanel.Run();
                });
            return true;
        }
    }

    public void Deselect()
    {
        MapObject.Map.ResetSelectionGamePanel();
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
    #endregion
}

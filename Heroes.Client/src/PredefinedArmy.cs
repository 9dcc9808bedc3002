/*
 * Ties a map object to a network component holding a predefined army and offers the attack action.
 * Initialization stores that component, and setting ArmyBalance updates it and asks MobVisualizer
 * to regenerate the model. AddAttackButton is shared with other selectables. For objects not owned
 * locally, it adds an Attack button that opens the attack window if the object has an army, or
 * sends a take request if it does not.
 */
using UnityEngine;

using Heroes.Common.NetworkFramework;
using Heroes.Common.Game.Map;
using Heroes.Common.Game;
using Heroes.Common.Balance;

[ExecuteInEditMode] 
public class PredefinedArmy : MapObjectComponent
{
    //---------------------------------------------------------------------------------
    PredefinedArmyComponent _predefinedArmyNetComponent;
    //---------------------------------------------------------------------------------
    public PredefinedArmyComponent ArmyNetComponent { get { return _predefinedArmyNetComponent; } }
    public Heroes.Common.Balance.PredefinedArmy ArmyBalance
    { 
        get 
        {
            // The getter returns null before initialization; the setter has no such check and
            // needs OnMapObjectInitialized to have run.
            if (_predefinedArmyNetComponent == null)
                return null;
            return _predefinedArmyNetComponent.Army; 
        } 
        set 
        { 
            _predefinedArmyNetComponent.Army = value;
            // The mob's model can be chosen from the army, so a new army rebuilds it.
            if (GetComponent<MobVisualizer>() != null)
                GetComponent<MobVisualizer>().UpdateModel();;
        } 
    }
    //---------------------------------------------------------------------------------
    #region UnityMethods
    #endregion

    #region Methods
    public void OnAttack()
    {
        MapObject mapObject = GetComponent<MapObject>();

        GameManager.WindowManager.Create<MobAttackWindow>("Windows/MobAttackWindow",
            (MobAttackWindow wnd) =>
            {
                // The window is modal and deleted when stopped, and it is handed to
                // AutoHideSelectionGamePanel.
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                GetComponent<MapObject>().Map.AutoHideSelectionGamePanel(wnd);
                wnd.Run();
                // Init with the map object comes after Run.
                wnd.Init(mapObject);
            });
    }

    public static bool AddAttackButton(MapSelectionGamePanel selectionGamePanel, MapObject mapObject)
    {
        OwnerComponent ownerComponent = mapObject.NetObject.GetComponent<OwnerComponent>();
        // The return value tells callers whether a button was added; ResourceMine shows its own
        // buttons only when this returns false.
        if (!ownerComponent.IsMine)
        {
            CachedPrefabs cache = selectionGamePanel.GetComponent<CachedPrefabs>();
            GameObject button = selectionGamePanel.AddButton(
                "TextButtonPrefab",
                ()=>
                {
                    PredefinedArmy army = mapObject.GetComponent<PredefinedArmy>();
                    if (army != null)
                        army.OnAttack();
                    else
                    {
                        // Without an army, the object is taken through a shared operation, and
                        // then the current selection is selected again with the flag false.
                        var req = new Heroes.Common.Operations.TakeMapObjectRequest();
                        req.Id = mapObject.NetObject.NetId;
                        GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(req);
                        ObjectSelector os = mapObject.Map.GetComponent<ObjectSelector>();
                        os.Select(os.Selection, false);
                    }
                });
            Utils.SetText(button, "Text", "Attack");
            return true;
        }
        return false;
    }

    static void NotifyNetObjectChanged()
    {
    }

    public override void OnMapObjectInitialized()
    {
        MapObject.RequireNetComponent<OwnerComponent>();
        _predefinedArmyNetComponent = MapObject.RequireNetComponent<PredefinedArmyComponent>();
    }
    #endregion
}

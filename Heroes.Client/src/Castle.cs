/*
 * Castle is the player's castle on the map. In game state it becomes clickable: a SelectorProxy
 * targeting this component is added, and a click routes that proxy through the map's
 * ObjectSelector. Select then shows a panel with a "castle" header and one button that opens the
 * profile's castle map. Deselect clears the panel again.
 */
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using UnityEngine;

public class Castle : MapObjectComponent, ISelectable
{
    void Update()
    {
        if(MapObject && !UnityEngine.Application.isPlaying)
        {
            return;
        }
    }

    public override void OnMapObjectInitialized()
    {
        base.OnMapObjectInitialized();
        // Outside game state no proxy or click action is set up, so the castle cannot be selected
        // by clicking.
        if(!GameManager.IsInGameState)
        {
            return;
        }

        var selectorProxy = gameObject.RequireComponent<SelectorProxy>();
        selectorProxy.Target = this;
        gameObject.ApplyClickAction(() =>
        {
            MapObject.Map.GetComponent<ObjectSelector>().Select(selectorProxy, true);
        });
    }


    public bool Select()
    {
        MapObject.Map.CreateSelectionGamePanel((selectionGamePanel) =>
        {
            var textWithDescPanel = selectionGamePanel.gameObject.SetVisible("InfoPanel", true);
            textWithDescPanel.HideSiblings();
            textWithDescPanel.SetTextId("HeaderText", "castle");
            textWithDescPanel.SetVisible("SubheaderText", false);

            // The button switches the game mode to the castle map held by the private profile's
            // map manager, passing null as the second argument.
            var clanButton = selectionGamePanel.AddButton("TextButtonPrefab",
                () =>
                    GameManager.GameModeSwitcher.OpenMap(GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap, null));
            clanButton.SetTextId("Text", "map_selection_panel/castle_button");
            selectionGamePanel.Run();
        });
        return true;
    }

    public void Deselect()
    {
        MapObject.Map.ResetSelectionGamePanel();
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
}

/*
 * Arena is a map building whose selection panel leads to two windows: a gambling game and online
 * ratings. OnMapObjectInitialized ensures the object has a TypeLevelComponent and makes this
 * component the TypeLevelVisualizer's select receiver. Select then builds the shared map selection
 * panel. It shows an "arena" header and lets the visualizer add its own buttons before the two
 * arena buttons. Deselect clears that panel again.
 */
using Heroes.Common.Game.Map;
using UnityEngine;

[ExecuteInEditMode]
public class Arena : MapObjectComponent, ISelectable
{
    MapObject _mapObject;
    GameObject _requestHelpButton;

    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// This must run before Select or Deselect, because both go through _mapObject and would throw
    /// while it is still null.
    /// </summary>
    public override void OnMapObjectInitialized()
    {
        _mapObject = GetComponent<MapObject>();
        _mapObject.RequireNetComponent<TypeLevelComponent>();
        GetComponent<TypeLevelVisualizer>().InternalSelectReceiver = this;
    }

    public bool Select()
    {
        // The panel is built inside the callback handed to the map, and Select reports true
        // without waiting for it.
        _mapObject.Map.CreateSelectionGamePanel((selectionGamePanel) =>
       {
           var cachedPrefabs = selectionGamePanel.GetComponent<CachedPrefabs>();
           var textWithDescPanel = selectionGamePanel.gameObject.SetVisible("InfoPanel", true);
           textWithDescPanel.HideSiblings();
           textWithDescPanel.SetTextId("HeaderText", "arena");
           textWithDescPanel.SetVisible("SubheaderText", false);

           // The arena buttons are added from inside the callback given to AddButtons, so they
           // appear wherever the visualizer places its custom buttons.
           GetComponent<TypeLevelVisualizer>().AddButtons(selectionGamePanel,
               () =>
               {
                   var gamblingGameButton = selectionGamePanel.AddButton("TextButtonPrefab",
                       () =>
                           GameManager.WindowManager.Create<GamblingGameWindow>("Windows/GamblingGameWindow",
                               (wnd) =>
                               {
                                   // Each window registers with the map so the selection panel is
                                   // auto-hidden while the window is open. The window is marked to
                                   // be deleted when it stops and to be modal, then it is run and
                                   // only afterwards initialised.
                                   GetComponent<MapObject>().Map.AutoHideSelectionGamePanel(wnd);
                                   wnd.IsDeleteOnStop = true;
                                   wnd.IsModal = true;
                                   wnd.Run();
                                   wnd.Init();
                               }));
                   gamblingGameButton.SetTextId("Text", "map_selection_panel/gambling_game");

                   var onlineRatingsButton = selectionGamePanel.AddButton("TextButtonPrefab",
                       () =>
                           GameManager.WindowManager.Create<OnlineRatingsWindow>(
                               "Windows/OnlineRatingsWindow",
                               (wnd) =>
                               {
                                   GetComponent<MapObject>().Map.AutoHideSelectionGamePanel(wnd);
                                   wnd.IsDeleteOnStop = true;
                                   wnd.IsModal = true;
                                   wnd.Run();
                                   wnd.Init();
                               }));
                   // The second button takes its label from the "map_selection_panel/arena_button"
                   // text id.
                   onlineRatingsButton.SetTextId("Text", "map_selection_panel/arena_button");
               });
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

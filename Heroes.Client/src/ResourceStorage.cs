/*
 * Makes a map object show and report the player's gold storage. On initialization it requires the
 * owner, type-level and storage net components, becomes the select receiver of the
 * TypeLevelVisualizer and sets up a fill indicator of gold against capacity, set up again whenever
 * the model changes. Selecting it opens a panel with buttons, a progress bar and a gold count
 * text. Deselecting resets that panel.
 */
using UnityEngine;

using Heroes.Common.Game.Map;
using Heroes.Common.Game;

[ExecuteInEditMode] 
public class ResourceStorage : MapObjectComponent, ISelectable
{
    //---------------------------------------------------------------------------------
    MapObject _mapObject;
    StorageComponent _storageNetComponent;
    //---------------------------------------------------------------------------------
    #region UnityMethods
    void Start()
    {
    }

    void Update()
    {
    }
    #endregion

    #region Implementation
    /// <summary>
    /// Sets _mapObject, which Select and Deselect read, so those rely on this having run first.
    /// </summary>
    public override void OnMapObjectInitialized()
    {
        _mapObject = GetComponent<MapObject>();
        _mapObject.RequireNetComponent<OwnerComponent>();
        _mapObject.RequireNetComponent<TypeLevelComponent>();
        _storageNetComponent = _mapObject.RequireNetComponent<StorageComponent>();

        TypeLevelVisualizer tlv = GetComponent<TypeLevelVisualizer>();
        tlv.InternalSelectReceiver = this;
        // The visual is set up again when the model changes, since the indicator lives on this
        // object's hierarchy.
        tlv.ModelChangedEvent +=
            (e) =>
            {
                UpdateVisual();
            };

        UpdateVisual();
    }

    private void UpdateVisual()
    {
        // The fill indicator shows how full the player's gold storage is.
        var mineVisual = gameObject.RequireComponent<ResourceMineVisual>();
        // Init gets a function, not a value, so the ratio comes from the profile when the visual
        // calls it; for example 500 gold with a capacity of 2000 gives 0.25.
        mineVisual.Init(() =>
        {
            ItemStorage amount = GameManager.NetworkConnection.PrivateProfile.Items;
            ItemStorage capacity = GameManager.NetworkConnection.PrivateProfile.Capacity;
            // Gold capacity is expected above zero; a zero capacity gives infinity or NaN.
            return (float)amount.GetItemCount(CurrencyItem.Gold) / capacity.GetItemCount(CurrencyItem.Gold);
        });
    }
    #endregion

    #region ISelectable implementation
    public bool Select()
    {
        _mapObject.Map.CreateSelectionGamePanel(
            (MapSelectionGamePanel selectionGamePanel) =>
            {
                CachedPrefabs cache = selectionGamePanel.GetComponent<CachedPrefabs>();
                // Only when AddAttackButton returns false are the visualizer's own buttons added,
                // with an empty callback.
                if (!PredefinedArmy.AddAttackButton(selectionGamePanel, _mapObject))
                {
                    GetComponent<TypeLevelVisualizer>().AddButtons(
                        selectionGamePanel, () => {});
                }
                selectionGamePanel.Run();
                // The progress is shown after Run, so the panel already exists.
                GameObject progressPanel = Utils.SetVisible(selectionGamePanel.gameObject, "ResourcePanel", true);
                // The cast to float before dividing keeps the fraction; 750 of 1000 gives 0.75,
                // where integer division would give 0.
                System.Action setProgress =
                    () =>
                    {
                        int amount = GameManager.NetworkConnection.PrivateProfile.Items.GetItemCount(CurrencyItem.Gold);
                        int capacity = GameManager.NetworkConnection.PrivateProfile.Capacity.GetItemCount(CurrencyItem.Gold);
                        GameObject progress = Utils.SetProgress(
                            progressPanel,
                            "Progress",
                            (float)amount / capacity);
                        Utils.SetVisible(progress, "NameText", false);

                        // The localized template's %current% and %total% markers are replaced with
                        // the amounts formatted with space separators.
                        Utils.SetText(progress, "Count", GameEngine.Localization.GetTextForce("map_selection_panel/storage_size")
                            .Replace("%current%", Utils.FormatWithSpaces(amount))
                            .Replace("%total%", Utils.FormatWithSpaces(capacity)));
                    };

                // Updated on every panel update, so the text follows gold changes while the panel
                // is open.
                selectionGamePanel.UpdateEvent += setProgress;
                setProgress();
            });
        // Returns true right away; the panel is filled in later, in the callback passed to
        // CreateSelectionGamePanel.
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

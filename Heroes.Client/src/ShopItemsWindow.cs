/*
 * Modal list window that shows one category of shop entries, each built as a ShopItem component on
 * a prefab copy. Run keeps a single such window by stopping any other one and taking over its
 * parent link, or else links itself under every open ShopWindow. Each Open*View method sets title
 * and description text, copies the ItemsPanel template, filters GetAvailableItems by a category
 * field, and finishes with SetOpenedView, which hides the main panel. ShopWindow calls Run before
 * an Open*View method.
 */
using Heroes.Common;
using Heroes.Common.Balance;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemsWindow : Window
{
    private GameObject _openedView;

    protected override void OnInitialize()
    {
        base.OnInitialize();
        // ItemsPanel is only a template; each Open*View method shows a fresh copy of it.
        Utils.SetVisible(gameObject, "ItemsPanel", false);
    }

    public override void Run()
    {
        base.Run();

        // Close other items windows
        bool found = false;
        // Only the first other ShopItemsWindow is handled; the loop breaks right after stopping
        // it.
        foreach (Window wnd in WndManager.Windows) {
            if (wnd is ShopItemsWindow && wnd != this) {
                // The parent link is read before RemoveLink detaches it, so this window can be
                // registered under the same parent.
                var parentWindow = wnd.ParentLink;
                wnd.RemoveLink();

                wnd.Stop();

                if (parentWindow != null) {
                    parentWindow.RegisterLink(this);
                }

                found = true;
                break;
            }
        }
        // With no previous items window, this one is linked under each open ShopWindow.
        if (!found) {
            foreach (Window wnd in WndManager.Windows) {
                if (wnd is ShopWindow) {
                    wnd.RegisterLink(this);
                }
            }
        }
    }

    private void SetOpenedView(GameObject view)
    {
        _openedView = view;

        // Hides the storage-full notice first; OpenFillStorageView shows it again afterwards when
        // its list is empty, so that order matters.
        Utils.SetVisible(_openedView, "StorageIsFullPanel", false);

        Utils.SetVisible(gameObject, "MainPanel", false);
    }

    /// <summary>
    /// Shared base filter for all views: entries with no sale settings that are open for sale.
    /// </summary>
    private System.Collections.Generic.List<ShopData> GetAvailableItems()
    {
        System.Collections.Generic.List<ShopData> items = new System.Collections.Generic.List<ShopData>();
        foreach (ShopData data in Balance.ShopBalance.Data) {
            if (data.SaleSettings == null && data.OpenedForSale) {
                items.Add(data);
            }
        }
        return items;
    }

    public void OpenFillStorageView()
    {
        Utils.SetTextId(gameObject, "Title", "shop/fill_storage_title");
        Utils.SetTextId(gameObject, "ShopDescText", "shop/fill_storage_desc");

        GameObject itemsPanel = Utils.Instantiate(gameObject, "ItemsPanel");

        System.Collections.Generic.List<ShopData> items = new System.Collections.Generic.List<ShopData>();
        foreach (ShopData item in GetAvailableItems()) {
            if (item.StorageFillPercent > 0) {
                items.Add(item);
            }
        }

        // Sorted by ascending fill percent so equal-priced neighbours sit next to each other for
        // the pass below.
        items.Sort((left, right) => left.StorageFillPercent.CompareTo(right.StorageFillPercent));

        // An entry is dropped when its price equals the next entry's, which keeps the last
        // (highest fill) of each run of equal prices; zero-priced entries are also dropped. For
        // fills 25, 50, 100 priced 10, 10, 20, only 50 and 100 remain.
        for (int i = 0; i < items.Count; i++) {
            var price = items[i].GetTotalPrice(GameManager.NetworkConnection.PrivateProfile);
            if (i < items.Count - 1) {
                var price2 = items[i + 1].GetTotalPrice(GameManager.NetworkConnection.PrivateProfile);
                if (price.Equals(price2)) {
                    items.RemoveAt(i);
                    // Stepping i back keeps the index on the element that moved into the removed
                    // slot.
                    --i;
                    continue;
                }
            }

            if (price.IsZero()) {
                items.RemoveAt(i);
                --i;
                continue;
            }
        }

        foreach (ShopData shopItem in items) {
            GameObject itemObject = Utils.Instantiate(itemsPanel, "FillStoragePrefab");
            ShopItem item = itemObject.AddComponent<ShopItem>();
            item.Init(this, shopItem);
        }

        SetOpenedView(itemsPanel);

        // An empty result, including all-zero prices, shows the storage-full notice instead of a
        // list.
        if (items.Count == 0) {
            Utils.SetVisible(itemsPanel, "StorageIsFullPanel", true);
        }
    }

    public void OpenPremiumView()
    {
        Utils.SetTextId(gameObject, "Title", "shop/premium_title");
        Utils.SetTextId(gameObject, "ShopDescText", "shop/premium_desc");

        GameObject itemsPanel = Utils.Instantiate(gameObject, "ItemsPanel");

        foreach (ShopData shopItem in GetAvailableItems()) {
            // Only in-app entries that grant items appear here.
            if (shopItem.IsInAppPurchase && shopItem.Items != null) {
                GameObject itemObject = Utils.Instantiate(itemsPanel, "PremiumPrefab");
                ShopItem item = itemObject.AddComponent<ShopItem>();
                item.Init(this, shopItem);
            }
        }

        SetOpenedView(itemsPanel);
    }

    public void OpenVipView()
    {
        Utils.SetTextId(gameObject, "Title", "shop/vip_title");
        Utils.SetTextId(gameObject, "ShopDescText", "shop/vip_desc");

        GameObject itemsPanel = Utils.Instantiate(gameObject, "ItemsPanel");

        foreach (ShopData shopItem in GetAvailableItems()) {
            // VIP entries are those with a nonzero VIP status length.
            if (shopItem.VipStatusLength.ToNetTime().Seconds != 0) {
                GameObject itemObject = Utils.Instantiate(itemsPanel, "VipPrefab");
                ShopItem item = itemObject.AddComponent<ShopItem>();
                item.Init(this, shopItem);
            }
        }

        SetOpenedView(itemsPanel);
    }

    public void OpenShieldsView()
    {
        Utils.SetTextId(gameObject, "Title", "shop/shield_title");
        Utils.SetTextId(gameObject, "ShopDescText", "shop/shield_desc");

        GameObject itemsPanel = Utils.Instantiate(gameObject, "ItemsPanel");

        foreach (ShopData shopItem in GetAvailableItems()) {
            // Shield entries need a positive shield length.
            if (shopItem.ShieldLength.ToNetTime().Seconds > 0) {
                GameObject itemObject = Utils.Instantiate(itemsPanel, "ShieldPrefab");
                ShopItem item = itemObject.AddComponent<ShopItem>();
                item.Init(this, shopItem);
            }
        }

        SetOpenedView(itemsPanel);
    }

    public void OpenUnitsView()
    {
        Utils.SetTextId(gameObject, "Title", "shop/units_title");
        Utils.SetTextId(gameObject, "ShopDescText", "shop/units_desc");

        GameObject itemsPanel = Utils.Instantiate(gameObject, "ItemsPanel");

        foreach (ShopData shopItem in GetAvailableItems()) {
            // Unit entries are those naming a unit type to activate; ShopItem shows its activation
            // state.
            if (!string.IsNullOrEmpty(shopItem.UnitTypeToActivate)) {
                GameObject itemObject = Utils.Instantiate(itemsPanel, "UnitPrefab");
                ShopItem item = itemObject.AddComponent<ShopItem>();
                item.Init(this, shopItem);
            }
        }

        SetOpenedView(itemsPanel);
    }
}

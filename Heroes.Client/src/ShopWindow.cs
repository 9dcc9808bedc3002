/*
 * Main shop window: five buttons each create a modal ShopItemsWindow for one category, and a promo
 * panel advertises one randomly chosen active sale. ShowMainPanel picks the sale into _sale, and
 * Update calls UpdateView every frame to refresh the countdown and hide the promo once the sale
 * ends. The promo button opens a SaleWindow; when that window goes Idle, ShowMainPanel runs again
 * and may pick a different sale. FindAvaiableSales is static and checks the profile's shop item
 * states against the balance data.
 */
using System.Collections.Generic;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;

public class ShopWindow : Window
{
    /// <summary>
    /// The sale shown in the promo panel, or null when none is shown; UpdateView clears it once the
    /// sale has ended.
    /// </summary>
    private ShopData _sale;

    protected override void OnInitialize()
    {
        base.OnInitialize();
        Utils.SetVisible(gameObject, "ItemsPanel", false);
        // The five category handlers share one pattern: create the window, set it to delete on
        // stop and modal, Run it (which links it), open the category view, then register it under
        // this window.
        Utils.ApplyClickAction(
            gameObject, "OpenResourcesPanel", () => {
                GameManager.WindowManager.Create<ShopItemsWindow>(
                    "Shop/Shop", (ShopItemsWindow shopWnd) => {   
                        shopWnd.IsDeleteOnStop = true;
                        shopWnd.IsModal = true;
                        shopWnd.Run();

                        shopWnd.OpenFillStorageView();

                        RegisterLink(shopWnd);
                    }
                );
            }
        );
        Utils.ApplyClickAction(
            gameObject, "OpenPremiumPanel", () => {
                GameManager.WindowManager.Create<ShopItemsWindow>(
                    "Shop/Shop", (ShopItemsWindow shopWnd) => {
                        shopWnd.IsDeleteOnStop = true;
                        shopWnd.IsModal = true;
                        shopWnd.Run();

                        shopWnd.OpenPremiumView();

                        RegisterLink(shopWnd);
                    }
                );
            }
        );
        Utils.ApplyClickAction(
            gameObject, "OpenShieldsPanel", () => {
                GameManager.WindowManager.Create<ShopItemsWindow>(
                    "Shop/Shop", (ShopItemsWindow shopWnd) => {
                        shopWnd.IsDeleteOnStop = true;
                        shopWnd.IsModal = true;
                        shopWnd.Run();

                        shopWnd.OpenShieldsView();

                        RegisterLink(shopWnd);
                    }
                );
            }
        );
        Utils.ApplyClickAction(
            gameObject, "OpenVipPanel", () => {
                GameManager.WindowManager.Create<ShopItemsWindow>(
                    "Shop/Shop", (ShopItemsWindow shopWnd) => {
                        shopWnd.IsDeleteOnStop = true;
                        shopWnd.IsModal = true;
                        shopWnd.Run();

                        shopWnd.OpenVipView();

                        RegisterLink(shopWnd);
                    }
                );
            }
        );
        Utils.ApplyClickAction(
            gameObject, "OpenUnitsPanel", () => {
                GameManager.WindowManager.Create<ShopItemsWindow>(
                    "Shop/Shop", (ShopItemsWindow shopWnd) => {
                        shopWnd.IsDeleteOnStop = true;
                        shopWnd.IsModal = true;
                        shopWnd.Run();

                        shopWnd.OpenUnitsView();

                        RegisterLink(shopWnd);
                    }
                );
            }
        );

        ShowMainPanel();
    }

    private void ShowMainPanel()
    {
        Utils.SetVisible(gameObject, "MainPanel", true);

        List<ShopData> sales = FindAvaiableSales();

        if (sales.Count > 0) {
            // One eligible sale is chosen uniformly at random each time the main panel is shown.
            _sale = sales[MathLib.Random.Global.Next(sales.Count)];

            Utils.SetVisible(gameObject, "PromoPanel", true);
            // The promo text key is built from the sale's edid with a "_promo" suffix.
            Utils.SetText(gameObject, "PromoText", GameEngine.Localization.GetTextForce("shop_item_" + _sale.GetEdid() + "_promo"));
            Utils.ApplyClickAction(
                gameObject, "PromoButton", () => {
                    GameManager.WindowManager.Create<SaleWindow>(
                        "SaleWindow/SaleWindow", (SaleWindow wnd) => {
                            wnd.IsDeleteOnStop = true;
                            wnd.IsModal = true;
                            wnd.Run();

                            // The promo handler reads _sale when clicked, so it opens whichever
                            // sale is current then.
                            wnd.Init(_sale, false);
                            // When the sale window returns to Idle, the main panel is rebuilt,
                            // which re-picks the sale and refreshes the promo.
                            wnd.StateChangedEvent += (WindowState oldState, WindowState newState) => {
                                if (newState == WindowState.Idle) {
                                    ShowMainPanel();
                                }
                            };

                            RegisterLink(wnd);
                        }
                    );
                }
            );
        } else {
            Utils.SetVisible(gameObject, "PromoPanel", false);
        }

        UpdateView();
    }

    /// <summary>
    /// Unity calls this once per frame, which keeps the sale countdown live.
    /// </summary>
    private void Update()
    {
        UpdateView();
    }

    private void UpdateView()
    {
        if (_sale != null) {
            // The state is looked up by the sale's id in the profile's shop items.
            ShopItemState itemState = GameManager.NetworkConnection.PrivateProfile.ShopItems[_sale.GetId()];
            Heroes.Common.NetworkFramework.Time timeLeft = itemState.SaleEndTime - GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime;

            // Once no whole seconds remain, the promo is hidden and _sale is cleared, so later
            // frames skip this block.
            if (timeLeft.Seconds > 0) {
                Utils.SetText(gameObject, "TimeLeftText", GameEngine.Localization.GetTextForce("sale_window/banner_time_left").Replace("%time%", Utils.FormatTime(timeLeft)));
            } else {
                Utils.SetVisible(gameObject, "PromoPanel", false);
                _sale = null;
            }
        }
    }

    public static System.Collections.Generic.List<ShopData> FindAvaiableSales(bool includeNotShowedYet = false)
    {
        var avaiableSales = new System.Collections.Generic.List<ShopData>();

        PrivateProfile profile = GameManager.NetworkConnection.PrivateProfile;
        foreach (var shopItem in profile.ShopItems) {
            ShopData data = Balance.ShopBalance.GetData(shopItem.Key);

            // Sales whose committed purchases have reached their maximum count are skipped.
            if (data.SaleSettings != null && shopItem.Value.CommitedPurchases >= data.SaleSettings.MaxPurchaseCount) {
                continue;
            }

            // A sale is active when the current think time lies within its start and end times,
            // both ends included.
            if (profile.CurrentThinkTime >= shopItem.Value.SaleStartTime && profile.CurrentThinkTime <= shopItem.Value.SaleEndTime) {
                // An active sale is listed only if its next show time is positive, unless
                // includeNotShowedYet lets it through regardless.
                if (shopItem.Value.NextShowTime.Seconds > 0 || includeNotShowedYet) {
                    avaiableSales.Add(data);
                }
            }
        }

        return avaiableSales;
    }
}

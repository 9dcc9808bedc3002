/*
 * Fills one shop entry's UI from a ShopData record and wires its click to a purchase. Init sets
 * the icon and name, shows unit activation state with a remaining-time bar, and shows either a
 * store price fetched asynchronously (in-app purchases) or an item price from the balance data. A
 * click goes through DoShopOperation, which sends in-app entries to the purchase manager (or
 * straight to the server when free or cheats are on) and other entries through a premium currency
 * check before a BuyShopItemRequest. The completion callback re-runs Init so the entry reflects
 * the new profile state.
 */
using System;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour
{
    public void Init(Window parentWnd, ShopData balanceShopData)
    {
        // The entry's icon is a single unit of the consumable identified by the record's edid; the
        // localized name key on the next line is built from the same edid.
        Utils.SetItemStorage(gameObject, "Item", new ItemStorage(new ConsumableItem(balanceShopData.GetEdid()), 1), parentDlg: parentWnd);
        Utils.SetText(gameObject, "NameText", GameEngine.Localization.GetTextForce(String.Format("shop_item_{0}", balanceShopData.GetEdid())));

        if (!string.IsNullOrEmpty(balanceShopData.UnitTypeToActivate)) {
            UnitActivationState unitActivationState = GameManager.NetworkConnection.PrivateProfile.UnitActivationStates.Find(x => x.UnitType == balanceShopData.UnitTypeToActivate);
            // An activation counts as running only while its expiration is strictly after the
            // profile's current think time; with no matching state, or an expired one, the
            // Activate panel is shown instead.
            if (unitActivationState != null && unitActivationState.ExpirationTime > GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime) {
                Heroes.Common.NetworkFramework.Time timeLeft = unitActivationState.ExpirationTime - GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime;
                    
                Utils.HideSiblings(Utils.SetVisible(gameObject, "ActivatedPanel", true));
                Utils.HideSiblings(Utils.SetVisible(gameObject, "BackActivated", true));
                // The bar fill is remaining seconds over the full activation length, for example
                // 1800 s left of a 3600 s length gives 0.5.
                GameObject progressBarObj = Utils.SetProgress(gameObject, "Progress", timeLeft.Seconds / (float)balanceShopData.UnitTypeToActivateLength.TotalSeconds);
                Utils.SetText(progressBarObj, "Text", GameEngine.Localization.GetTextForce("shop/item_expires_at").Replace("%time%", Utils.FormatTime(timeLeft)));
            } else {
                Utils.HideSiblings(Utils.SetVisible(gameObject, "ActivatePanel", true));
                Utils.HideSiblings(Utils.SetVisible(gameObject, "BackActivate", true));
            }
        }
                
        // Computed once per Init and captured by the click handler, so it reflects the profile at
        // the time the entry was last built.
        bool cantApplyStorageItem = false;

        if (balanceShopData.IsInAppPurchase) {
            if (balanceShopData.IsFree(GameManager.NetworkConnection.PrivateProfile)) {
                Utils.SetText(gameObject, "Price", GameEngine.Localization.GetTextForce("free"));
            } else {
                // The "..." placeholder stays until the purchase manager reports the store price.
                Utils.SetText(gameObject, "Price", "...");
                GameEngine.PurchaseManager.GetProductPrice(
                    balanceShopData,
                    (string price) => {
                        // The callback can arrive after this entry has been destroyed, so it stops
                        // here instead of writing to a dead object.
                        if (!Utils.IsAlive(this)) return;
                        Utils.SetText(gameObject, "Price", price);
                    }
                );
            }
        } else {
            // The item price is drawn into PriceItem when the prefab has one, otherwise onto
            // BuyButton; with neither, no price is shown and the storage check below is skipped.
            Transform priceItemTransform = transform.FindRec("PriceItem");
            if (priceItemTransform == null) {
                priceItemTransform = transform.FindRec("BuyButton");
            }

            if (priceItemTransform != null) {
                ItemStorage price = balanceShopData.GetTotalPrice(GameManager.NetworkConnection.PrivateProfile);
                Utils.SetItemStorage(priceItemTransform.gameObject, null, price);

                // A zero total price on an entry that fills storage marks it as not applicable,
                // and a click then shows the storage-full message instead of buying.
                if (price.IsZero() && balanceShopData.StorageFillPercent != 0) {
                    cantApplyStorageItem = true;
                }
            }
        }

        // Button
        Transform buyButton = transform.FindRec("BuyButton");
        if (buyButton == null) {
            // Prefabs without a BuyButton make the whole entry clickable.
            buyButton = transform;
        }

        Utils.ApplyClickAction(buyButton.gameObject, () => {
            if (cantApplyStorageItem) {
                GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_storage_is_full"), 2f);
            } else {
                DoShopOperation(
                    balanceShopData,
                    (bool result) => {
                        // Re-running Init redraws price, activation state and the storage flag
                        // from the updated profile.
                        Init(parentWnd, balanceShopData);
                    }
                );
            }
        });
    }

    /// <summary>
    /// Public entry point for a purchase of any ShopData: in-app records go to MakeInApp, all
    /// others to MakePremiumOperation; onFinished is passed through unchanged.
    /// </summary>
    public static void DoShopOperation(ShopData balanceData, Action<bool> onFinished)
    {
        if (balanceData.IsInAppPurchase) {
            MakeInApp(balanceData, onFinished);
        } else {
            MakePremiumOperation(balanceData, onFinished);
        }
    }

    private static void MakePremiumOperation(ShopData balanceData, Action<bool> onFinished)
    {
        int price, costWithoutPremium;
        // ComputeAmounts fills price and costWithoutPremium against gold; only costWithoutPremium
        // is used below.
        balanceData.ComputeAmounts(GameManager.NetworkConnection.PrivateProfile, CurrencyItem.Gold, out price, out costWithoutPremium);

        if (balanceData.Price != null) {
            // The record's own premium currency price is added, so the check below covers both
            // parts; for example 30 from ComputeAmounts plus 20 premium in Price requires 50
            // premium.
            costWithoutPremium += balanceData.Price.GetItemCount(CurrencyItem.Premium);
        }

        if (GameManager.NetworkConnection.PrivateProfile.Items.IsEnough(CurrencyItem.Premium, costWithoutPremium)) {
            BuyShopItemRequest request = new BuyShopItemRequest();
            request.BalanceId = balanceData.GetId();
            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(request);
        } else {
            GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_not_enough_premium"), 2f);
        }

        // Reached in both branches, so onFinished receives true even when the premium check failed
        // and no request was sent.
        onFinished(true);
    }

    private static void MakeInApp(ShopData inapp, Action<bool> onFinished)
    {
        // With cheats enabled or a free item, the store is skipped and the request goes directly
        // to the server, reporting true right away.
        if (Cheats.Enabled || inapp.IsFree(GameManager.NetworkConnection.PrivateProfile)) {
            BuyShopItemRequest request = new BuyShopItemRequest();
            request.BalanceId = inapp.GetId();
            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(request);
            onFinished(true);
        } else {
            // Paid in-app items hand onFinished to the purchase manager, which decides when and
            // with what result it is called.
            GameEngine.PurchaseManager.Purchase(inapp, onFinished);
        }
    }
}

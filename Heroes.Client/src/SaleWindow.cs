/*
 * Shows a limited-time offer for one shop item and counts down to its end. Init fills the texts
 * from localization keys built from the item's edid and lays out the sale items and gifts. It then
 * fills the old and new prices asynchronously. Update redraws the countdown every frame from
 * profile time and leaves the window once the sale has expired. ComputeProfit values the whole
 * offer in premium currency against a regular premium pack. GetPriceWithoutProfit scales that
 * pack's store price by the ratio to show an "old price".
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using UnityEngine;

public class SaleWindow : Window
{
    private GameObject _openedView;
    private ShopData _shopData;

    public SaleWindow() : base() { }

    public void Init(ShopData shopData, bool atStart)
    {
        _shopData = shopData;

        string name = GameEngine.Localization.GetTextForce(string.Format("shop_item_{0}", shopData.GetEdid()));
        // The description key depends on `atStart`, which switches between the "_desc_at_start"
        // and "_desc" texts.
        string desc = GameEngine.Localization.GetTextForce(string.Format(atStart ? "shop_item_{0}_desc_at_start" : "shop_item_{0}_desc", shopData.GetEdid()));
        string notice = GameEngine.Localization.GetTextForce(string.Format("shop_item_{0}_notice", shopData.GetEdid()));

        Utils.SetText(gameObject, "Title", GameEngine.Localization.GetTextForce("sale_window/title").Replace("%name%", name));
        Utils.SetText(gameObject, "ShopItemNameText", name);
        Utils.SetText(gameObject, "ShopItemDescText", desc);
        Utils.SetText(gameObject, "NoticeText", notice);

        // Items

        GameObject itemsFirstLine = Utils.Instantiate(gameObject, "GiftItemPrefab");
        // The first row shows the sale's own item set. Each gift then gets its own row with its
        // count.
        Utils.SetItemStorage(itemsFirstLine, null, shopData.Items, null, false, this);
        foreach (var gift in shopData.GiftItems.Items)
        {
            GameObject item = Utils.Instantiate(gameObject, "GiftItemPrefab");
            Utils.SetItemStorage(item, null, new ItemStorage(gift.Key, gift.Value), null, false, this);
        }

        // Price
        Utils.SetText(gameObject, "Price2", GameEngine.Localization.GetTextForce("sale_window/price_2").Replace("%old_price%", "..."));
        Utils.SetText(gameObject, "Price4", GameEngine.Localization.GetTextForce("sale_window/price_4").Replace("%new_price%", "...")); 
        GameEngine.PurchaseManager.GetProductPrice(shopData, (price) =>
        {
            // The store callback may arrive after the window is gone. In that case it returns
            // without touching the UI.
            if (!Utils.IsAlive(this))
                return;
            GetPriceWithoutProfit(shopData, (originalPrice) =>
            {
                Utils.SetText(gameObject, "Price2", GameEngine.Localization.GetTextForce("sale_window/price_2").Replace("%old_price%", originalPrice));
                Utils.SetText(gameObject, "Price4", GameEngine.Localization.GetTextForce("sale_window/price_4").Replace("%new_price%", price));
            });
        });

        UpdateView();
    }

    private void UpdateView()
    {
        // Looks up the sale's state by shop id in the private profile. The remaining time is the
        // sale end minus the profile's current time.
        ShopItemState itemState = GameManager.NetworkConnection.PrivateProfile.ShopItems[_shopData.GetId()];
        Heroes.Common.NetworkFramework.Time timeLeft = itemState.SaleEndTime - GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime;
        if( timeLeft.Seconds > 0)
        {
            Utils.SetText(gameObject, "TimeLeftText", GameEngine.Localization.GetTextForce("sale_window/time_left").Replace("%time%", Utils.FormatTime(timeLeft)));
        }
        else
        {
            Utils.SetText(gameObject, "TimeLeftText", GameEngine.Localization.GetTextForce("sale_window/time_left").Replace("%time%", "0"));
            // At zero or less the label shows "0" and the window steps back.
            GoBack();
        }
    }

    void Update()
    {
        UpdateView();
    }

    public override void Stop()
    {
        base.Stop();
        GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(new SaleWasViewedRequest { SaleId = _shopData.GetId() }); // Uninstall sale after any way to close this window
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        Utils.ApplyClickAction(gameObject, "BuyButton", () =>
        {
            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(new SaleWasViewedRequest { SaleId = _shopData.GetId() }); // Uninstall sale after any way to close this window
            ShopItem.DoShopOperation(_shopData, (result) =>
            {
                if (result)
                    Close();
            });
        });
    }

    /// <summary>
    /// Returns the offer's value ratio and the reference pack used to get it. Sale premium is added
    /// to the premium value of the gifts: currencies are converted, and consumables count the
    /// premium part of their total price. Other gift types add nothing.
    /// </summary>
    public static KeyValuePair<decimal, ShopData> ComputeProfit(ShopData shopData)
    {
        int premiumPrice = shopData.Items.GetItemCount(CurrencyItem.Premium);
        foreach (KeyValuePair<Item, int> itemRecord in shopData.GiftItems.Items)
        {
            if (itemRecord.Key is CurrencyItem)
            {
                var itemSample = itemRecord.Key as CurrencyItem;
                premiumPrice += CurrencyItem.ResourcesToPremium(itemRecord.Key, itemRecord.Value);
            }
            else if (itemRecord.Key is ConsumableItem)
            {
                var itemSample = itemRecord.Key as ConsumableItem;
                premiumPrice += itemSample.BalanceData.GetTotalPrice(GameManager.NetworkConnection.PrivateProfile).GetItemCount(CurrencyItem.Premium);
            }
        }

        // This ratio is returned together with the sale itself when no regular premium pack
        // exists.
        decimal minProfit = 100.0M;

        ShopData result = null;
        foreach (var shopItem in Balance.ShopBalance.Data)
        {
            if (shopItem.SaleSettings == null && shopItem.Items != null && shopItem.Items.GetItemCount(CurrencyItem.Premium) > 0)
            {
                // The chosen pack climbs while it still holds less premium than both the candidate
                // and the sale, so the result depends on list order. For example, with a sale of
                // 500 and packs 100, 300 and 1000 in that order, 100 is replaced by 300 and then
                // by 1000.
                if (result == null || (result.Items.GetItemCount(CurrencyItem.Premium) < shopItem.Items.GetItemCount(CurrencyItem.Premium) && result.Items.GetItemCount(CurrencyItem.Premium) < shopData.Items.GetItemCount(CurrencyItem.Premium)))
                {
                    result = shopItem;
                }
            }
        }

        if (result == null)
        {
            return new KeyValuePair<decimal, ShopData>(minProfit, shopData);
        }

        int premiumCount = result.Items.GetItemCount(CurrencyItem.Premium);

        // The reference pack always has premium above 0, so the division is defined. For example,
        // a value of 1500 against a pack of 1000 gives 1.5.
        return new KeyValuePair<decimal, ShopData>((decimal)premiumPrice / premiumCount, result);
    }
    /// <summary>
    /// Scales the reference pack's localized store price by the ratio. The digits are cut to an
    /// integer and padded with zeros to the same number of decimals. For example, "$4.99" times 1.5
    /// gives 7.485, which becomes "$7.00". An empty string is returned when no digits are found or
    /// the number fails to parse.
    /// </summary>
    private void GetPriceWithoutProfit(ShopData shopData, Action<string> onResult)
    {
        KeyValuePair<decimal, ShopData> profit = ComputeProfit(shopData);
        GameEngine.PurchaseManager.GetProductPrice(profit.Value, (priceInfo) => {
            if (!Utils.IsAlive(this))
                return;
            string resultString = string.Empty;
            string sign = string.Empty;
            char[] digits = "0123456789".ToCharArray();
            int numbersStartPosition = priceInfo.IndexOfAny(digits);
            if (numbersStartPosition == -1)
            {
                onResult(resultString);
                return;
            }
            int numbersEndPosition = priceInfo.LastIndexOfAny(digits);
            if (numbersEndPosition == -1)
            {
                onResult(resultString);
                return;
            }

            // The number part runs from the first digit to the last, so currency symbols on either
            // side stay out of it.
            string numberPart = priceInfo.Substring(numbersStartPosition, numbersEndPosition - numbersStartPosition + 1);

            if (numberPart.IndexOf('.') != -1)
            {
                sign = ".";
            }
            else if (numberPart.IndexOf(',') != -1)
            {
                sign = ",";
            }

            string normalized = numberPart.Replace(",", ".");
            int symbolCountAfterZero = 0;
            int zeroPos = normalized.IndexOf(".");
            if (zeroPos != -1)
            {
                // Counts how many digits follow the decimal separator, so the output keeps that
                // many places. For example, "4.99" gives 2.
                symbolCountAfterZero = normalized.Length - zeroPos - 1;
            }

            decimal number;
            if(!decimal.TryParse(normalized, out number))
            {
                onResult(resultString);
                return;
            }

            decimal discountNumber = number * profit.Key;
            string discountNumberString = ((int)(discountNumber)).ToString();

            if(symbolCountAfterZero > 0)
            {
                discountNumberString += sign;
                for (int i = 0; i < symbolCountAfterZero; ++i)
                {
                    discountNumberString += "0";
                }
            }

            resultString = priceInfo;
            // Every occurrence of the number part in the store string is replaced with the new
            // value.
            resultString = priceInfo.Replace(numberPart, discountNumberString);

            onResult(resultString);
        });
    }
}

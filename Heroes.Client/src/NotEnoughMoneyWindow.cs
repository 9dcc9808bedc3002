/*
 * Checks whether the player's profile holds the required items and, if not, offers a remedy before
 * running onSuccess. A premium shortfall opens a window that leads to the shop. Any other
 * shortfall that storage capacity can hold opens a window offering to exchange premium for the
 * missing resource. Otherwise only an error popup appears. The coroutine waits until an opened
 * window reaches the Idle state, then checks the items again and calls onSuccess only if they are
 * now enough.
 */
using System;
using System.Collections;
using Heroes.Common.Game;
using Heroes.Common.Operations;
using UnityEngine;

public class NotEnoughMoneyWindow : Window
{
    public string Title
    {
        set { Utils.SetText(gameObject, "Title", value); }
    }

    public string Message
    {
        set { Utils.SetText(gameObject, "MessageText", value); }
    }

    public ItemStorage RequiredItems
    {
        set
        {
            Utils.SetItemStorage(gameObject, "Action", value, GameManager.NetworkConnection.PrivateProfile.Items);
        }
    }

    public static void ShowUsePremiumWindow(Action<NotEnoughMoneyWindow> onShowed)
    {
        // The callback fills the window only after Run, so onShowed can set Title, Message or
        // RequiredItems on a live window.
        GameManager.WindowManager.Create<NotEnoughMoneyWindow>("Windows/NotEnoughMoneyWindow", wnd =>
        {
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();

            onShowed(wnd);
        });
    }

    public static void ShowIfNeed(ItemStorage requiredItems, Action onSuccess)
    {
        // The coroutine is hosted on the game manager, because this static method has no component
        // of its own to run it.
        GameManager.Instance.StartCoroutine(ShowIfNeedCoroutine(requiredItems, onSuccess));
    }

    private static IEnumerator ShowIfNeedCoroutine(ItemStorage requiredItems, Action onSuccess)
    {
        if (!GameManager.NetworkConnection.PrivateProfile.Items.IsEnough(requiredItems))
        {
            int neededPremium = 0;

            // Premium takes priority: if any premium is required, the premium window is shown even
            // when other resources are also short.
            neededPremium = requiredItems.GetItemCount(CurrencyItem.Premium);

            if (neededPremium > 0)
            {
                // The window is assigned inside the creation callback. The loop below therefore
                // waits first for creation and then for the window's state to be Idle.
                NotEnoughMoneyWindow window = null;
                GameManager.WindowManager.Create<NotEnoughMoneyWindow>("Windows/NotEnoughPremiumWindow", wnd =>
                {
                    window = wnd;

                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.Run();

                    wnd.Title = GameEngine.Localization.GetTextForce("not_enough_premium_title").Replace("%value%", CurrencyItem.Premium.ToString());
                    wnd.Message = GameEngine.Localization.GetTextForce("not_enough_premium_text").Replace("%value%", Utils.FormatWithSpaces(neededPremium));

                    Utils.ApplyClickAction(wnd.gameObject, "Action", () =>
                    {
                        GameManager.WindowManager.Create<ShopItemsWindow>("Shop/Shop", shopWnd =>
                        {
                            shopWnd.IsDeleteOnStop = true;
                            shopWnd.IsModal = true;
                            shopWnd.Run();
                            shopWnd.OpenPremiumView();
                        });
                        wnd.Stop();
                    });

                });


                while (window == null || window.State != WindowState.Idle)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else if (GameManager.NetworkConnection.PrivateProfile.Capacity.IsEnough(requiredItems))
            {
                NotEnoughMoneyWindow window = null;
                GameManager.WindowManager.Create<NotEnoughMoneyWindow>("Windows/NotEnoughMoneyWindow", wnd =>
                {
                    window = wnd;

                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.Run();

                    Item item = null;
                    int count = 0;
                    // Picks the first item whose requirement exceeds what is held. The shortfall
                    // is then computed: requiring 500 while holding 320 gives count 180.
                    foreach (var item1 in requiredItems.Items)
                    {
                        if (item1.Value > GameManager.NetworkConnection.PrivateProfile.Items.GetItemCount(item1.Key))
                        {
                            item = item1.Key;
                            count = item1.Value;
                            break;
                        }
                    }

                    count -= GameManager.NetworkConnection.PrivateProfile.Items.GetItemCount(item);

                    wnd.Title = GameEngine.Localization.GetTextForce("not_enough_money_title").Replace("%value%", item.ToString());
                    wnd.Message = GameEngine.Localization.GetTextForce("not_enough_money_text").Replace("%value%", Utils.FormatWithSpaces(count));

                    // The shortfall is priced in premium and shown through RequiredItems, which
                    // displays it against the player's current items.
                    int premium = CurrencyItem.ResourcesToPremium(item, count);

                    var items = new ItemStorage();
                    items.SetItemCount(CurrencyItem.Premium, premium);

                    wnd.RequiredItems = items;


                    Utils.ApplyClickAction(wnd.gameObject, "Action", () =>
                    {
                        // With enough premium, an exchange of that premium for the exact shortfall
                        // is sent. Otherwise the shop opens on its premium view. The window stops
                        // in either case.
                        if (GameManager.NetworkConnection.PrivateProfile.Items.IsEnough(CurrencyItem.Premium, premium))
                        {
                            ExchangePremiumRequest exchangeRequest = new ExchangePremiumRequest();
                            exchangeRequest.PremiumToSell = premium;
                            exchangeRequest.ResourceTypeToBuy = item;
                            exchangeRequest.ResourceCountToBuy = count;
                            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(exchangeRequest);
                        }
                        else
                        {
                            GameManager.WindowManager.Create<ShopItemsWindow>("Shop/Shop", shopWnd =>
                            {
                                shopWnd.IsDeleteOnStop = true;
                                shopWnd.IsModal = true;
                                shopWnd.Run();
                                shopWnd.OpenPremiumView();
                            });
                        }
                        wnd.Stop();
                    });
                });

                while (window == null || window.State != WindowState.Idle)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                // Here storage cannot hold the required items. Only a timed popup is shown, with
                // no wait, so the final check below normally fails.
                GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_not_enough_storage_capacity"), 2f);
            }
        }
        
        // The items are checked again after any window closes, so onSuccess runs only if the
        // player now has enough.
        if (GameManager.NetworkConnection.PrivateProfile.Items.IsEnough(requiredItems))
            onSuccess();
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }
}

/*
 * Decides what must happen before a contract starts, and calls onResult when the player may go
 * ahead. ShowIfNeeded computes the prices; a TempErrorException goes to the game's handler and
 * aborts. An instant price needs only a money check. Otherwise, once the base price passes the
 * money check, the callback runs at once if there is no extra slot price. If there is one, this
 * modal offers to force-finish the first active contract or to buy an extra slot. Either choice
 * sets Result, and onResult runs when the window turns Idle with Result true.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.Events;

public class BuyExtraSlotWindow : Window
{
    public static void ShowIfNeeded(Window parentWnd, StartContractRequestBase contractRequest, Action onResult)
    {
        ItemStorage extraSlotPrice;
        List<ContractBase> activeContracts;
        ItemStorage price;

        try
        {
          // All three out values come from this call; on failure none of them is used, because the
          // method returns.
          contractRequest.ComputePrices(GameManager.NetworkConnection, out price, out extraSlotPrice, out activeContracts);
        }
        catch (TempErrorException ex)
        {
          GameManager.Instance.HandleException(ex);
          return;
        }

        // An instant price skips both the base price check and the slot dialog.
        if (contractRequest.InstantPrice != null)
        {
            NotEnoughMoneyWindow.ShowIfNeed(contractRequest.InstantPrice, () =>
            {
                onResult();
            });
            return;
        }

        NotEnoughMoneyWindow.ShowIfNeed(price, () =>
        {
            if (extraSlotPrice != null)
            {
                GameManager.WindowManager.Create<BuyExtraSlotWindow>("Windows/BuyExtraSlotWindow", (wnd) =>
                {
                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.Run();
                    // The first active contract is the one offered for force-finishing, so the
                    // list must be nonempty whenever extraSlotPrice is set.
                    wnd.Init(activeContracts[0], contractRequest, extraSlotPrice);
                    wnd.StateChangedEvent += (WindowState oldState, WindowState newState) =>
                    {
                        // If the window closes in any other way, Result stays false and onResult
                        // does not run.
                        if (newState == WindowState.Idle && wnd.Result)
                        {
                            onResult();
                        }
                    };

                    parentWnd.RegisterLink(wnd);
                });
            }
            else
            {
                onResult();
            }
        });
    }

    private bool Result
    {
        get;
        set;
  }

  private ContractBase _contractToForceFinish;

    private void Init(ContractBase contractToForceFinish, StartContractRequestBase contractRequest, ItemStorage extraSlotPrice)
    {
        this._contractToForceFinish = contractToForceFinish;
        // The click handler checks money against this price captured at Init, while OnUpdate
        // refreshes only the displayed price.
        ItemStorage forceFinishPrice = ContractBase.ComputeForceFinishPrice(this._contractToForceFinish.GetForceFinishTimeLeft());

        Utils.ApplyClickAction(this.gameObject, "ForceFinishButton", () =>
        {
            NotEnoughMoneyWindow.ShowIfNeed(forceFinishPrice, () =>
            {
                var req = new ForceFinishContractRequest()
                {
                    Id = _contractToForceFinish.NetObject.NetId,
                    ComponentType = _contractToForceFinish.GetType(),
                    SlotId = _contractToForceFinish.SlotId
                };
                // Result is set and the window stops right after sending, without waiting for a
                // reply.
                GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(req);

                this.Result = true;
                this.Stop();
            });
        });

        Utils.ApplyClickAction(this.gameObject, "BuyExtraSlotButton", () =>
        {
            NotEnoughMoneyWindow.ShowIfNeed(extraSlotPrice, () =>
            {
                // No request is sent here; the price is only recorded on the request object passed
                // in.
                contractRequest.ExtraSlotPrice = extraSlotPrice;
                this.Result = true;
                this.Stop();
            });
        });

        Utils.SetItemStorage(this.gameObject, "ForceFinishButton", forceFinishPrice);
        Utils.SetItemStorage(this.gameObject, "BuyExtraSlotButton", extraSlotPrice);
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    protected override void OnUpdate()
    {
        if (this._contractToForceFinish != null)
        {
            ItemStorage forceFinishPrice = ContractBase.ComputeForceFinishPrice(this._contractToForceFinish.GetForceFinishTimeLeft());
            Utils.SetItemStorage(this.gameObject, "ForceFinishButton", forceFinishPrice);

            // Once the reported Seconds value reaches zero or below, both buttons are disabled,
            // and nothing here enables them again.
            if(this._contractToForceFinish.GetForceFinishTimeLeft().Seconds <= 0)
            {
                Utils.SetInteractable(this.gameObject, "ForceFinishButton", false);
                Utils.SetInteractable(this.gameObject, "BuyExtraSlotButton", false);
            }
        }
        base.OnUpdate();
    }
}

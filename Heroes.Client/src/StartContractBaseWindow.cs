/*
 * Shows a dialog for starting or speeding up a contract on a map mine. Init builds a throwaway
 * contract from the request to read its price, duration and VIP speed-up. It then shows one of
 * three panels: the start panel with a normal and an instant button, the progress panel with a
 * force-finish button when a contract is already running, or the info panel when the mine is not
 * found. While a contract runs, OnUpdate calls UpdateView, so the progress bar, remaining time and
 * force-finish price keep refreshing. Start and force-finish requests both go through the shared
 * network protocol and then close the window.
 */
using System;
using UnityEngine;
using Heroes.Common.Operations;
using Heroes.Common.Game.Map;
using Heroes.Common.Game;
using Time = Heroes.Common.NetworkFramework.Time;

public class StartContractBaseWindow : Window
{
    StartContractRequestBase _contractRequest = null;

    /// <summary>
    /// The running contract passed to Init, or null. UpdateView and the force-finish button read
    /// it; while it is null, the progress view stays idle.
    /// </summary>
    ContractBase _contractToForceFinish;

    public void Init(StartContractRequestBase contractRequest, ContractBase activeContract, Action<ContractBase> onUpgradeStarted)
    {
        _contractRequest = contractRequest;
        _contractToForceFinish = activeContract;

        // Every panel starts hidden so that only the one chosen below is visible. If reading the
        // preview throws, all three stay hidden.
        Utils.SetVisible(gameObject, "UpgradePanel", false);
        Utils.SetVisible(gameObject, "ProgressPanel", false);
        Utils.SetVisible(gameObject, "InfoPanel", false);

        var mine = MapOperationHelper.GetMineObject(GameManager.NetworkConnection, contractRequest.Id);

        if(mine != null)
        {
            ItemStorage upgradePrice;
            Time upgradeLength;
            decimal vipAcceleration;

            ContractBase contract = null;
            try
            {
                // The contract is built only to read its numbers. The finally block detaches it
                // from its network object whether the reads succeed or throw, so the preview does
                // not stay attached to the mine.
                contract = contractRequest.CreateContract(GameManager.NetworkConnection, mine);
                upgradePrice = contract.GetOriginalPrice();
                upgradeLength = contract.GetFinalLength();
                vipAcceleration = contract.GetVipAcceleration();

                Utils.SetText(gameObject, "TimeLengthPrefixText", GameUtils.GetTextForContract("{0}_time_length", contract));
            }
            catch(TempErrorException ex)
            {
                // Only TempErrorException is caught, and the window is left with all panels
                // hidden. Other exceptions still propagate after the finally block runs.
                GameManager.Instance.HandleException(ex);
                return;
            }
            finally
            {
                if(contract != null)
                    contract.NetObject.RemoveComponent(contract);
            }

            Utils.SetText(gameObject, "TimeLengthText", Utils.FormatTime(upgradeLength));

            // The VIP line appears only when the contract has a speed-up and the player's VIP
            // deactivation time is at or before the current think time. For example, 3600 s with
            // an acceleration of 0.25 gives (int)(3600 × 0.75) = 2700 s; the cast truncates any
            // fraction.
            if(vipAcceleration != 0 && GameManager.NetworkConnection.PrivateProfile.VipStatusDeactivationTime <= GameManager.NetworkConnection.CurrentThinkTime.Seconds)
            {
                Utils.SetVisible(gameObject, "TextPanelVip", true);
                Time vipUpgradeLength = Time.FromSeconds((int)(upgradeLength.Seconds * (1 - vipAcceleration)));
                Utils.SetText(gameObject, "VipTimeLengthText", Utils.FormatTime(vipUpgradeLength));
            }
            else
                Utils.SetVisible(gameObject, "TextPanelVip", false);

            if(activeContract == null)
            {
                Utils.SetVisible(gameObject, "UpgradePanel", true);

                // Passing a null instant price makes StartUpgrade send a normal start.
                Utils.ApplyClickAction(gameObject, "UpgradeButton",
                    () => { StartUpgrade(contractRequest, null, onUpgradeStarted); }
                );

                Utils.SetItemStorage(gameObject, "UpgradeButton", upgradePrice, GameManager.NetworkConnection.PrivateProfile.Items);

                // The instant cost depends on both price and length. It is computed once here, so
                // the instant button shows a fixed price for as long as the window stays open.
                ItemStorage instantCost = ContractBase.ComputeInstantPrice(upgradePrice, upgradeLength);

                Utils.ApplyClickAction(gameObject, "InstantButton",
                    () => { StartUpgrade(contractRequest, instantCost, onUpgradeStarted); }
                );

                Utils.SetItemStorage(gameObject, "InstantButton", instantCost, GameManager.NetworkConnection.PrivateProfile.Items);
            }
            else
            {
                Utils.SetVisible(gameObject, "ProgressPanel", true);

                UpdateView();

                Utils.ApplyClickAction(gameObject, "ForceFinishButton", () => {
                    // The price is computed at click time rather than captured, because the time
                    // left keeps shrinking between Init and the click.
                    var forceFinishCost = ContractBase.ComputeForceFinishPrice(_contractToForceFinish.GetForceFinishTimeLeft());
                    // Sending the request and closing the window are handed to
                    // NotEnoughMoneyWindow as a callback, together with the cost.
                    NotEnoughMoneyWindow.ShowIfNeed(forceFinishCost, () => {
                        var forceFinishRequest = new ForceFinishContractRequest()
                        {
                            Id = _contractToForceFinish.NetObject.NetId,
                            ComponentType = _contractToForceFinish.GetType(),
                            SlotId = _contractToForceFinish.SlotId
                        };
                        GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(forceFinishRequest);
                        Stop();
                    });

                } );
            }
        }
        else
        {
            // When there is no mine object for the request id, only the info panel is shown and no
            // buttons are wired.
            Utils.SetVisible(gameObject, "InfoPanel", true);
        }
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        // Until Init runs, the window defaults to showing the info panel.
        Utils.SetVisible(gameObject, "UpgradePanel", false);
        Utils.SetVisible(gameObject, "ProgressPanel", false);
        Utils.SetVisible(gameObject, "InfoPanel", true);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Refreshes on every update; UpdateView does nothing until Init has set a running
        // contract.
        UpdateView();
    }

    public override void Stop()
    {
        base.Stop();

        // Closing the window also unloads assets that are no longer in use.
        GameEngine.Instance().UnloadUnusedAssets();
    }

    private void UpdateView()
    {
        if (_contractToForceFinish != null)
        {
            // The price is recomputed on each refresh from the remaining force-finish time.
            var price = ContractBase.ComputeForceFinishPrice(_contractToForceFinish.GetForceFinishTimeLeft());
            Utils.SetItemStorage(gameObject, "ForceFinishButton", price);

            if(_contractToForceFinish.NetObject != null)
            {
                GameObject e = Utils.SetProgress(gameObject, "UpgradeProgress", _contractToForceFinish.GetProgress());
                Utils.SetText(e, "Text", Utils.FormatTime(_contractToForceFinish.GetTimeLeft()));
            }
            else
            {
                // Once the contract has no network object, the bar is drawn full with a fixed
                // "100%" label instead of a remaining time.
                GameObject e = Utils.SetProgress(gameObject, "UpgradeProgress", 1);
                Utils.SetText(e, "Text", "100%");
            }

            // The button is disabled when there is nothing left to skip; nothing here enables it
            // again.
            if(_contractToForceFinish.GetForceFinishTimeLeft().Seconds == 0)
                Utils.SetInteractable(gameObject, "ForceFinishButton", false);
        }
    }

    private void StartUpgrade(StartContractRequestBase startRequest, ItemStorage instantCost, Action<ContractBase> onUpgradeStarted)
    {
        // Null here means a normal start; a price means an instant start.
        startRequest.InstantPrice = instantCost;

        BuyExtraSlotWindow.ShowIfNeeded(this, startRequest, () => {
            ContractBase createdContract = null;
            // The handler is attached before the request is sent. createdContract is set only if
            // the event fires during ExecuteSharedOperation; otherwise onUpgradeStarted receives
            // null.
            startRequest.OnContractCreatedEvent += (contract) =>
            {
                createdContract = contract;
            };

            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(startRequest);

            Stop();

            onUpgradeStarted(createdContract);
        } );
    }
}

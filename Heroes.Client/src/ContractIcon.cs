/*
 * Shows one contract slot: the contract icon and its remaining time, which is redrawn every frame,
 * or an empty slot when the contract is null. Clicking a filled slot opens the contract's map and
 * selects and scrolls to its map object; clicking an empty slot shows a short notification
 * instead. The click handler reads the Contract property when the click happens, so a later Init
 * call changes what the same click action does.
 */
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using Heroes.Common.Tools;
using Contract = Heroes.Common.Game.Map.ContractBase;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Image = UnityEngine.UI.Image;

public class ContractIcon : MonoBehaviour
{
    public ContractBase Contract { get; private set; }
    /// <summary>
    /// A null contract stands for an empty slot: the "Icon" child is hidden and the time text is
    /// cleared.
    /// </summary>
    public void Init(ContractBase contract)
    {
        Contract = contract;
        if (Contract != null)
        {
            GameUtils.SetContractIcon(gameObject, Contract);
            Utils.SetVisible(gameObject, "Icon", true);
        }
        else
        {
            Utils.SetVisible(gameObject, "Icon", false);
        }

        UpdateView();

        Utils.ApplyClickAction(gameObject, delegate ()
        {
            if (Contract != null)
            {
                // The map is taken from the manager's UserData with `as`, so it is null when
                // UserData holds any other type.
                var map = Contract.Manager.UserData as Heroes.Common.Game.Map.Map;
                GameManager.GameModeSwitcher.OpenMap(map,
                    delegate (MapWindow wnd)
                    {
                        var m = wnd.Map;

                        var obj = m.FindMapObject(Contract.NetObject);
                        if (obj != null)
                        {
                            // The selection is cleared and ForceSelectContract is set before
                            // Select(obj), so the new selection is made with this contract already
                            // forced.
                            m.Select(null);
                            m.ForceSelectContract = Contract;
                            m.Select(obj);
                            m.ScrollTo(obj);
                        }
                    });
            }
            else
            {
                GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification, GameEngine.Localization.GetTextForce("popup_message_free_slot_is_empty"), 2.0f);
            }
        });
    }

    void UpdateView()
    {
        if (Contract != null)
        {
            Utils.SetText(gameObject, "TimeLeftText", Utils.FormatTime(Contract.GetTimeLeft()));
        }
        else
        {
            Utils.SetText(gameObject, "TimeLeftText", string.Empty);
        }
    }

    /// <summary>
    /// Redrawing every frame is what makes the time-left text count down without any other calls.
    /// </summary>
    void Update()
    {
        UpdateView();
    }
}

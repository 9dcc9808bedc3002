/*
 * Shows one build queue item with its queued count. Init creates the ItemAmountPanel with an "x"
 * postfix. Update polls every frame, copying the queued count into the panel and setting StateText
 * to the item's name. Item reads from that panel, so Count and Update need Init to have run first.
 */
using Heroes.Common.Game.Map;
using Heroes.Common.Game;
using UnityEngine;


public class BuildQueueElement : MonoBehaviour
{
    public void Init(BuildQueueBase netBuildQueue, Item item)
    {
        this._netBuildQueue = netBuildQueue;

        this._amountPanel = this.gameObject.AddComponent<ItemAmountPanel>();
        this._amountPanel.Item = item;
        this._amountPanel.PostFix = "x";

    }

    public Item Item
    {
        get
        {
            return this._amountPanel.Item;
        }
    }

    public int Count
    {
        get
        {
            // This is a linear scan where the first entry for the item wins; it returns 0 when the
            // item is not queued.
            foreach (var q in this._netBuildQueue.BuildQueue)
            {
                if (q.Item == this.Item)
                    return q.Count;
            }
            return 0;
        }
    }

    private void Awake()
    {
    }

    private void Update()
    {
        if(_amountPanel != null)
        {
            this._amountPanel.Amount = this.Count;
        }

        Utils.SetTextId(this.gameObject, "StateText", this.Item.GetName());
    }

    private Heroes.Common.Game.Map.BuildQueueBase _netBuildQueue;
    private ItemAmountPanel _amountPanel;
}

/*
 * Shows a cart for each resource producer and turns each cart into a collect button. At
 * initialization it walks the network objects that have a ResourceProductionComponent, pairs the
 * k-th one with child "cart_k", and keeps the pairs in Visuals. Each frame, a cart is visible only
 * when its producer's fill reaches the collect threshold and its owner check passes. Clicking a
 * cart collects through ResourceMine.CollectResource and, for gold, plays an effect.
 */
using UnityEngine;
using System.Collections.Generic;

using Heroes.Common.Game;
using Heroes.Common.Game.Map;

public class ResourceCartManager : MapObjectComponent
{
    //---------------------------------------------------------------------------------
    public struct Node
    {
        public ResourceMineVisual Visual;
        public ResourceProductionComponent ResProdComp;
    }
    //---------------------------------------------------------------------------------
    List<Node> _visuals = new List<Node>();
    //---------------------------------------------------------------------------------
    public List<Node> Visuals { get { return _visuals; } }
    //---------------------------------------------------------------------------------
    #region UnityMethods
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Unity's bool check on the component also fails for a destroyed MapObject.
        if (!MapObject)
            return;

        if (!GameManager.IsInGameState)
            return;

        foreach (var node in _visuals)
        {
            float percent = node.ResProdComp.GetAmountPercent();
            OwnerComponent ownerComp = node.ResProdComp.NetObject.GetComponent<OwnerComponent>();
            Utils.SetVisible(node.Visual.gameObject, 
                percent >= Heroes.Common.Balance.Balance.CommonBalance.CollectIndicatorPercent && ownerComp.IsMineWithZone());
        }
    }
    #endregion

    #region MapObjectComponent implementation
    public override void OnMapObjectInitialized()
    {
        base.OnMapObjectInitialized();

        if (!GameManager.IsInGameState)
            return;

        int count = 1;
        foreach (var obj in GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.NetObjects)
        {
            ResourceProductionComponent resourceProd = obj.GetComponent<ResourceProductionComponent>();
            if (resourceProd == null)
                continue;

            // The counter advances for each producer even when its cart is missing, so producer k
            // always maps to cart_k; with three producers and only cart_1 and cart_3, the second
            // producer gets no cart.
            Transform cart = transform.FindRec("cart_" + count.ToString());
            ++count;

            if (cart != null)
            {
                var visual = cart.gameObject.RequireComponent<ResourceMineVisual>();
                // resourceProd and cart are declared inside the loop, so each closure keeps its
                // own producer and cart.
                visual.Init(() => resourceProd.GetAmountPercent());
                Utils.ApplyClickAction(visual.gameObject, 
                    () => 
                {
                    ItemStorage resources = ResourceMine.CollectResource(resourceProd);
                    // Gold is read from the amount CollectResource returns, which is the requested
                    // amount after the storage limit.
                    int gold = resources.GetItemCount(CurrencyItem.Gold);
                    if (gold > 0)
                    {
                        GameObject effectTemplate = MapObject.Map.Effects.FindChild("AddResourcesEffect").gameObject;
                        GameObject effect = Instantiate(effectTemplate);
                        effect.transform.SetParent(this.transform, false);
                        effect.SetActive(true);
                        Vector3 oldPosition = cart.position;
                        // The effect is placed 10 units lower in z than the cart.
                        oldPosition.z -= 10f;
                        effect.transform.position = oldPosition;
                        Utils.PlayAnimation(effect, "AddResourcesEffect");
                        effect.AddComponent<DestroyOnFinish>();

                        Utils.SetText(effect, "Text", "+" + gold);

                        GameEngine.SoundManager.PlaySound("General/collect_gold");
                    }
                });
                _visuals.Add(new Node() { Visual = visual, ResProdComp = resourceProd });
            }
        }
        // Applies visibility at once instead of waiting for the next frame.
        Update();
    }
    #endregion
}

/*
 * Lists the buildable map objects and shows one item for each, with a build button, an info
 * button, texts and an icon. Init walks the private profile's map network objects and keeps those
 * that have a TypeLevelComponent and whose type is flagged for this window in balance. It then
 * creates one "Prefab" copy per kept object and gives each copy a CreateBuildingItem. Each item
 * links back to the window so it can close it once a build goes through, and it enables or greys
 * itself by the object's level and the home town's level.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Heroes.Common.Game.Map;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;

public class CreateBuildingWindow : Window
{
    public void Init()
    {
        List<TypeLevelComponent> objects = new List<TypeLevelComponent>();
        foreach (NetworkObject obj in GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.NetObjects)
        {
            TypeLevelComponent lvlCompoennt = obj.GetComponent<TypeLevelComponent>();
            if (lvlCompoennt == null)
                continue;

            // The flag is read from the level 1 balance entry of the object's type, so it applies
            // per type whatever level the object is at.
            if (Balance.MapObjectsCommonBalance.GetData(lvlCompoennt.BalanceData.Type, 1).ShowInCreateBuildingWindow)
                objects.Add(lvlCompoennt);
        }

        // The callback's id is the position in objects, so items follow the order in which the
        // network objects were enumerated.
        Utils.InstantiateFromPrefab(gameObject, string.Empty, "Prefab", objects.Count, (id, obj) => {
            obj.RequireComponent<CreateBuildingItem>().Init(this, objects[id]);
        });
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }
}

public class CreateBuildingItem : MonoBehaviour
{
    public void Init(CreateBuildingWindow parentWnd, TypeLevelComponent typeLevelComponent)
    {
        ItemSpendPanel itemSpendPanel  = Utils.ApplyItemSpendAction(gameObject, string.Empty, typeLevelComponent.BalanceData.UpgradePrice, () =>
        {
            TypeLevelVisualizer.ShowUpgradeWindow(typeLevelComponent, null, (wnd) =>
            {
            }, (contract) => {
                // The whole create window is stopped once the upgrade yields a contract; the
                // window-shown callback above does nothing.
                parentWnd.Stop();
            });
        });
        
        Utils.ApplyClickAction(gameObject, "InfoButton", () => {
            GameManager.WindowManager.Create<MapObjectInfoWindow>("Windows/MapObjectInfoWindow", (wnd) => {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.InitInfoPanel(typeLevelComponent);
            });
        });
        
        // Keys are built from the type: a type X reads map_object_X here and
        // map_object_X_short_desc below.
        Utils.SetText(gameObject, "TitleText", GameEngine.Localization.GetTextForce("map_object_" + typeLevelComponent.BalanceData.Type));
        Utils.SetText(gameObject, "DescText", GameEngine.Localization.GetTextForce("map_object_" + typeLevelComponent.BalanceData.Type + "_short_desc"));

        bool isInteractable = false;
        var profile = GameManager.NetworkConnection.PrivateProfile;

        // The three states exclude each other. An object is already built if its level is above 0
        // or it carries an UpgradeBuildingComponent. Otherwise it is buildable if the home town's
        // level reaches RequiredTownhallLevel, and locked if not: for example, town level 3 with a
        // requirement of 4 is locked. Only the buildable state sets isInteractable.
        if (typeLevelComponent.BalanceData.Level > 0 || typeLevelComponent.NetObject.GetComponent<UpgradeBuildingComponent>() != null)
        {
            Utils.SetVisible(gameObject, "PriceItem", false);
            Utils.SetVisible(gameObject, "AlreadyBuildText", true);
            Utils.SetVisible(gameObject, "NeedTownHallUpgradeText", false);
        }
        else if (profile.MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level >= typeLevelComponent.BalanceData.RequiredTownhallLevel)
        {
            Utils.SetVisible(gameObject, "PriceItem", true);
            Utils.SetVisible(gameObject, "AlreadyBuildText", false);
            Utils.SetVisible(gameObject, "NeedTownHallUpgradeText", false);
            isInteractable = true;
        }
        else
        {
            Utils.SetVisible(gameObject, "PriceItem", false);
            Utils.SetVisible(gameObject, "AlreadyBuildText", false);
            Utils.SetVisible(gameObject, "NeedTownHallUpgradeText", true);
        }

        Utils.SetInteractable(gameObject, isInteractable);

        Utils.SetSprite(gameObject, "BuildingIcon", "MapObjects/" + typeLevelComponent.BalanceData.Type + "_1_icon");
        var buildingIconImage = Utils.FindComponent<UnityEngine.UI.Image>(gameObject, "BuildingIcon");

        // Items that can't be built get the grayscale material loaded by name; buildable ones keep
        // the image's existing material.
        if (isInteractable == false)
        {
            buildingIconImage.material = AssetLoader.LoadAsset<Material>("GrayScale");
        }
    }
}

/*
 * Makes the hero tent on the map selectable. Once the map object is initialized in game state, a
 * click goes through the map's ObjectSelector to Select, which fills the map's selection panel
 * with hero buttons and a hero info block. Deselect removes that panel again.
 */
using UnityEngine;
using Heroes.Common.Balance;
using Heroes.Common.Operations;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Game;
using Heroes.Common.Game.Hero;
using Heroes.Common.Game.Map;

public class HeroTent : MapObjectComponent, ISelectable {
    void Update() {
        if (MapObject && !Application.isPlaying) {
            return;
        }
    }

    public override void OnMapObjectInitialized() {
        base.OnMapObjectInitialized();
        // Outside game state only the base initialization runs, so no proxy or click action is
        // attached.
        if (!GameManager.IsInGameState) {
            return;
        }

        var selectorProxy = gameObject.RequireComponent<SelectorProxy>();
        // The ObjectSelector is handed the proxy, not this component; the proxy's Target is what
        // links the selection back here.
        selectorProxy.Target = this;
        gameObject.ApplyClickAction(() => MapObject.Map.GetComponent<ObjectSelector>().Select(selectorProxy, true));
    }

    public bool Select() {
        // Content is filled in the callback once the map has created the panel. The panel is
        // started with Run only after every element is in place, and Select reports success right
        // away.
        MapObject.Map.CreateSelectionGamePanel(selectionGamePanel => {
            GameObject infoPanel = selectionGamePanel.gameObject.SetVisible("InfoPanel", true);
            // Hides the panel's other sections so only the info panel shows.
            infoPanel.HideSiblings();
            infoPanel.SetTextId("HeaderText", "hero_tent");
            infoPanel.SetVisible("SubheaderText", false);
            GameObject openHeroBtn = selectionGamePanel.AddButton("TextButtonPrefab", () => GameManager.GameModeSwitcher.GamePanel.OpenHeroWindow());
            openHeroBtn.SetTextId("Text", "map_selection_panel/hero_skills");
            GameObject playerInfoBtn = selectionGamePanel.AddButton("TextButtonPrefab", () => PlayerInfoWindow.Show(null, GameManager.NetworkConnection.PublicProfile.Id));
            playerInfoBtn.SetTextId("Text", "map_selection_panel/player_info");
            Hero hero = GameManager.NetworkConnection.PrivateProfile.Hero;
            GameObject heroInfoPanel = Utils.Instantiate(selectionGamePanel.gameObject, "HeroInfoPrefab");
            // The level and total experience are put into localized templates through the %level%
            // and %exp% placeholders.
            heroInfoPanel.SetText("SubheaderText", GameEngine.Localization.GetTextForce("level_text").Replace("%level%", hero.Level.ToString()));
            heroInfoPanel.SetText("TotalExpText", GameEngine.Localization.GetTextForce("map_selection_panel/hero_exp_total")
                .Replace("%exp%", GameManager.NetworkConnection.PrivateProfile.Hero.Exp.FormatWithSpaces()));
            // With cheats enabled, clicking the level subheader sends a cheat request that adds
            // one hero level.
            if (Heroes.Common.Cheats.Enabled) {
                heroInfoPanel.ApplyClickAction("SubheaderText", () => {
                    CheatRequest request = new CheatRequest() { HeroLevelToAdd = 1 };
                    GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(request);
                });
            }
            heroInfoPanel.RequireComponent<HeroDescription>().Init(hero);
            selectionGamePanel.Run();
        });
        return true;
    }

    public void Deselect() {
        MapObject.Map.ResetSelectionGamePanel();
    }

    public Vector3 GetPosition() {
        return transform.position;
    }
}

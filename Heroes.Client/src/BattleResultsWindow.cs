/*
 * Fills in the battle results window from the local player's side. Init reorders the two
 * participants so that "attacker" always means the local player, then shows the win or lose state,
 * item changes, experience, VIP and premium-unit experience, league bonus and rating, and plays a
 * matching sound. OnInitialize wires the Ok button to close the window.
 */
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Battle.BattleType;
using UnityEngine;

public class BattleResultsWindow : Window
{
    public BattleResultsWindow()
    {
    }

    public void Init(Heroes.Common.Game.Battle.BattleType.BattleType battleType, BattleResults results)
    {
        var attacker = results.Attacker;
        var defender = results.Defender;

        // When the local player is not the recorded attacker, the two sides are swapped, so every
        // later lookup by attacker.PlayerId reads the local player's results.
        if (attacker.PlayerId != GameManager.NetworkConnection.PublicProfile.Id)
        {
            attacker = results.Defender;
            defender = results.Attacker;
        }

        if (results.WinnerPlayerId == attacker.PlayerId)
        {
            Utils.SetVisibleRec(gameObject, "Win", true);
            Utils.SetVisibleRec(gameObject, "Lose", false);
            Utils.SetText(gameObject, "Title", GameEngine.Localization.GetTextForce("result_win"));
        }
        else
        {
            Utils.SetVisibleRec(gameObject, "Win", false);
            Utils.SetVisibleRec(gameObject, "Lose", true);
            Utils.SetText(gameObject, "Title", GameEngine.Localization.GetTextForce("result_lose"));
        }

        // The starting total is grabbed loot plus reward loot, for example 100 gold grabbed and 20
        // rewarded gives 120. Online battles replace this total with the battle type's own
        // computation. Raid battles keep the sum but negate it when the local player is the raid's
        // enemy user, so 120 is shown as -120.
        ItemStorage purchasedItems = new ItemStorage();
        purchasedItems.Add(results.GrabbedLoot);
        purchasedItems.Add(results.RewardLoot);

        if (battleType is OnlineBattle)
        {
            purchasedItems = battleType.GetItemsChange(attacker.PlayerId, results);
        }
        else if (battleType is RaidBattle)
        {
            RaidBattle raidBattle = (RaidBattle) battleType;
            if (attacker.PlayerId == raidBattle.EnemyRaidResponse.UserId)
            {
                purchasedItems.Multiply(-1);
            }
        }

        TopGamePanel.AddItems(transform, purchasedItems);

        // The Exp element is hidden when the total is zero, but its Count text is still written.
        int exp = battleType.GetTotalExp(attacker.PlayerId, results);
        Utils.SetVisible(gameObject, "Exp", exp != 0);
        Utils.SetText(transform.ForceFindRec("Exp").gameObject, "Count", exp.ToString());

        bool hasPanels = false;

        // vip
        if (GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial) || exp == 0)
        {
            // VIP panels stay hidden during the initial tutorial or when no experience was earned.
            Utils.SetVisible(gameObject, "VipInfoPanel", false);

            Utils.SetVisible(gameObject, "BuyVipButton", false);
            Utils.SetVisible(gameObject, "BuyVipInfoPanel", false);
        }
        else
        {
            // VIP experience is derived from GetExp rather than the total shown above. With VIP
            // active it appears as earned experience; otherwise it appears as an offer beside the
            // buy button. Only the active case counts toward hasPanels.
            int vipExp = Heroes.Common.Balance.Balance.CommonBalance.ComputeVipExp(battleType.GetExp(attacker.PlayerId, results));
            if (attacker.VipActivated)
            {
                Utils.SetVisible(gameObject, "BuyVipButton", false);
                Utils.SetVisible(gameObject, "BuyVipInfoPanel", false);

                var panel = Utils.SetVisible(gameObject, "VipInfoPanel", true);
                Utils.SetText(panel.transform.ForceFindRec("VipExp").gameObject, "Count", vipExp.ToString());

                hasPanels = true;
            }
            else
            {
                Utils.SetVisible(gameObject, "BuyVipButton", true);
                var panel = Utils.SetVisible(gameObject, "BuyVipInfoPanel", true);
                Utils.SetVisible(gameObject, "VipInfoPanel", false);
                Utils.SetText(panel.transform.ForceFindRec("VipExp").gameObject, "Count", vipExp.ToString());
            }
        }

        // premium units
        int premiumUnitsCount = battleType.GetPremiumUnitsCount(attacker.PlayerId, results);
        // Premium-unit experience uses the same base experience together with the unit count. The
        // panel appears only for a positive result.
        int premiumUnitsExp = Heroes.Common.Balance.Balance.CommonBalance.ComputePremiumUnitsExp(battleType.GetExp(attacker.PlayerId, results), premiumUnitsCount);
        if (premiumUnitsExp > 0)
        {
            Utils.SetVisible(gameObject, "PremiumUnitsPanel", true);
            Utils.SetText(transform.ForceFindRec("PremiumUnitsExp").gameObject, "Count", premiumUnitsExp.ToString());
            hasPanels = true;
        }
        else
        {
            Utils.SetVisible(gameObject, "PremiumUnitsPanel", false);
        }

        ItemStorage leagueBonus = battleType.GetLeagueBonus(attacker.PlayerId, results);
        if (!leagueBonus.IsZero())
        {
            var leaguePanel = Utils.SetVisible(gameObject, "LeaguePanel", true);
            // The %league% placeholder is replaced by a localized title whose key is built from
            // the league level, so level 3 reads "league_3_title".
            Utils.SetText(gameObject, "LeagueText", GameEngine.Localization.GetTextForce("has_league_bonus_desc").Replace("%league%", GameEngine.Localization.GetTextForce(string.Format("league_{0}_title", attacker.LeagueLevel))));

            Utils.SetItemStorage(leaguePanel, null, leagueBonus);
            hasPanels = true;
        }
        else
        {
            Utils.SetVisible(gameObject, "LeaguePanel", false);
        }

        // The header appears only when the VIP info, premium-unit or league panel is shown; the
        // buy-VIP offer alone does not show it.
        Utils.SetVisible(gameObject, "MorePanelHeader", hasPanels);

        int rating = 0;
        if (battleType != null)
        {
            // Raid score is used first and arena score only when raid score is zero. The rating
            // stays zero when battleType is null or both scores are zero, which hides the element.
            rating = battleType.GetRaidScore(attacker.PlayerId, results);

            if (rating == 0)
            {
                rating = battleType.GetArenaScore(attacker.PlayerId, results);
            }
        }

        Utils.SetVisible(gameObject, "PvpRating", rating != 0);
        Utils.SetText(transform.ForceFindRec("PvpRating").gameObject, "Count", rating.ToString());

        Utils.ApplyClickAction(gameObject, "BuyVipButton", () => {
            // Once the shop window is created, it opens modally on its VIP view and this window
            // stops.
            GameManager.WindowManager.Create<ShopItemsWindow>("Shop/Shop", (shopWnd) => {
                shopWnd.IsDeleteOnStop = true;
                shopWnd.IsModal = true;
                shopWnd.Run();
                shopWnd.OpenVipView();
                Stop();
            });
        });

        // music
        GameEngine.SoundManager.StopMusic(0.1f);

        // The sound uses the same winner check as the title, and it plays after the music has been
        // stopped.
        if (results.WinnerPlayerId == attacker.PlayerId)
        {
            GameEngine.SoundManager.PlaySound("BattleMisc/win");
        }
        else
        {
            GameEngine.SoundManager.PlaySound("BattleMisc/lose");
        }
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        // Ok simply stops the window.
        Utils.ApplyClickAction(gameObject, "Ok", Stop);
    }
}

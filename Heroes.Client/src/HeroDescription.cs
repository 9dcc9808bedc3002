/*
 * Fills a hero summary panel with level, player info, league name, total experience and progress
 * toward the next level. Init writes the fixed values once. Update rewrites the two skill point
 * counts every frame, so they follow changes made to the same Hero object elsewhere. The league
 * name arrives later, through a callback.
 */
using Heroes.Common;
using Heroes.Common.Balance.Skills;
using Heroes.Common.Balance;
using Heroes.Common.Game.Hero;
using Heroes.Common.Operations;
using Heroes.Common.Ratings;
using UnityEngine;
using Heroes.Common.Game;
using System;

public class HeroDescription : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
        if (_hero == null)
        {
            return;
        }
        Utils.SetText(gameObject, "CapacitySkillPoints", _hero.GetSkillPoints(SkillType.CapacitySkill).ToString());
        Utils.SetText(gameObject, "SecondarySkillPoints", _hero.GetSkillPoints(SkillType.SecondarySkill).ToString());
    }

    public void Init(Hero hero)
    {
        _hero = hero;
        Utils.SetText(gameObject, "HeroLevel", hero.Level.ToString());

        GameUtils.SetPlayerInfo(GameManager.NetworkConnection, gameObject, GameManager.NetworkConnection.PublicProfile.Id, null);
        // The request is asynchronous; the league name is written only when the table arrives.
        GameManager.NetworkConnection.CommonLogic.RequestMyLeagueTable(leagueTable =>
        {
            LeagueWindow.SetLeagueName(gameObject, leagueTable);
        });

        Utils.SetText(gameObject, "HeroExpTotal", GameEngine.Localization.GetTextForce("herowindow_exp_total").Replace("%count%", hero.Exp.ToString()));
        var heroLevels = Heroes.Common.Balance.Balance.HeroLevels.GetData("default");
        int currentLevelExp = heroLevels.GetByLevel(hero.Level).Exp;
        string heroExpProgressText = GameEngine.Localization.GetTextForce("map_selection_panel/hero_exp_to_next_level");
        if (heroLevels.GetByLevel(hero.Level + 1) != null)
        {
            int nextLevelExp = heroLevels.GetByLevel(hero.Level + 1).Exp;
            // This is the share of the current level's span already earned, and the float cast
            // avoids integer division. With thresholds of 100 and 250 and 160 exp, the bar is 60 /
            // 150 = 0.4 and the text shows 60 / 150.
            var go = Utils.SetProgress(gameObject, "Progress", (float)(hero.Exp - currentLevelExp) / (nextLevelExp - currentLevelExp));
            heroExpProgressText = heroExpProgressText.Replace("%exp%", Utils.FormatWithSpaces(hero.Exp - currentLevelExp).ToString() + " / " + Utils.FormatWithSpaces(nextLevelExp - currentLevelExp).ToString());
            Utils.SetText(go, "Text", heroExpProgressText);
        }
        else
        {
            // With no entry for the next level, the bar is full and the text shows only the exp
            // above the current threshold.
            var go = Utils.SetProgress(gameObject, "Progress", 1);
            heroExpProgressText = heroExpProgressText.Replace("%exp%", (hero.Exp - currentLevelExp).ToString());
            Utils.SetText(go, "Text", heroExpProgressText);
        }
        Utils.SetText(gameObject, "Name", GameEngine.Localization.GetTextForce("herowindow_exp"));
    }

    private Hero _hero;
}

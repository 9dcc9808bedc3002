/*
 * Level-up notice that names the hero's new level and has a button to open the hero window.
 */
using Heroes.Common.Balance.Skills;
using Heroes.Common.Game.Hero;
using UnityEngine;
using Heroes.Common;
using System;

public class HeroLevelUpWindow : Window
{
    public HeroLevelUpWindow()
    {
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    public void Init(Hero hero)
    {
        string text = GameEngine.Localization.GetTextForce("hero_level_up_desc_1");
        // %level% in the first localized text is replaced by the hero's level.
        text = text.Replace("%level%", hero.Level.ToString());
        Utils.SetText(gameObject, "Text1", text);
        text = GameEngine.Localization.GetTextForce("hero_level_up_desc_2");
        Utils.SetText(gameObject, "Text2", text);

        // Opens the hero window through the game panel, then closes this notice.
        Utils.ApplyClickAction(gameObject, "OpenHeroWindowButton", () =>
        {
            GameManager.GameModeSwitcher.GamePanel.OpenHeroWindow();
            Stop();
        });
    }
}

/*
 * Shows one skill of a hero, with minus and plus buttons that change its level directly on the
 * given Hero object. Each click reports the skill id and a change of -1 or +1 to the callback from
 * Init. UpdateState then redraws the level, button states, price, description and title, and it
 * also runs every frame. Nothing is drawn until Init sets the hero and skill.
 */
using Heroes.Common.Balance;
using Heroes.Common.Balance.Skills;
using Heroes.Common.Game.Hero;
using Heroes.Common.Operations;
using UnityEngine;
using System;

public class SkillPanel : MonoBehaviour
{
    public SkillPanel()
    {
    }

    void Awake()
    {
    }

    void Update()
    {
        UpdateState();
    }

    public void Init(Hero hero, Skill skill, Action<int, int> onLevelUpSkill)
    {
        _hero = hero;
        _originalLevel = hero.GetSkillLevel(skill);
        _skill = skill;

        // Tries a level-specific icon first, e.g. Skills/<Edid>_2 at level 2, then falls back to
        // Skills/<Edid>.
        if (!Utils.SetSprite(gameObject, "SkillIcon", "Skills/" + skill.Edid + "_" + _originalLevel, false))
        {
            Utils.SetSprite(gameObject, "SkillIcon", "Skills/" + skill.Edid, false);
        }

        Utils.ApplyClickAction(gameObject, "MinusButton", () =>
        {
            _skill.DoLevelDown(_hero);
            onLevelUpSkill(_skill.GetId(), -1);
            UpdateState();
        });

        Utils.ApplyClickAction(gameObject, "PlusButton", () =>
        {
            _skill.DoLevelUp(_hero);
            onLevelUpSkill(_skill.GetId(), 1);
            UpdateState();
        });

        UpdateState();
    }

    private void UpdateState()
    {
        if (_hero == null || _skill == null)
        {
            return;
        }

        Utils.SetText(gameObject, "SkillLevelText", _hero.GetSkillLevel(_skill).ToString());
        var isSkillAtMaxLevel = _hero.GetSkillLevel(_skill) >= _skill.MaxLevel;
        int defaultLevel;
        // A skill missing from DefaultHeroSkills gets 0, so minus is disabled only at or below
        // that default level.
        Heroes.Common.Balance.Balance.CommonBalance.DefaultHeroSkills.TryGetValue(_skill.Edid, out defaultLevel);
        Utils.SetInteractable(gameObject, "MinusButton", _hero.GetSkillLevel(_skill) > defaultLevel);
        Utils.SetInteractable(gameObject, "PlusButton", !isSkillAtMaxLevel && _skill.IsEnoughSkillPointsToLevelUp(_hero));
        if (isSkillAtMaxLevel)
        {
            Utils.SetTextId(gameObject, "LevelUpPriceText", "hero_window/skill_at_max_level");
        }
        else
        {
            string lvlUpPriceText = GameEngine.Localization.GetTextForce("hero_window/skill_points_need");
            lvlUpPriceText = lvlUpPriceText.Replace("%count%", _skill.GetLevelUpPrice(_hero).ToString());
            Utils.SetText(gameObject, "LevelUpPriceText", lvlUpPriceText);
        }

        string skillDescText = GameEngine.Localization.GetTextForce("skill_" + _skill.Edid + "_desc");
        // Unlearned skills show the level-1 effect. The decimal is shown as a whole percent,
        // truncated, so 0.155 becomes 15.
        decimal effect = _skill.GetEffect<decimal>(Mathf.Max(1, _hero.GetSkillLevel(_skill)));
        skillDescText = skillDescText.Replace("%value%", ((int)(effect * 100)).ToString());
        Utils.SetText(gameObject, "SkillDescText", skillDescText);

        string skillTitleText = GameEngine.Localization.GetTextForce("skill_" + _skill.Edid + "_title");
        // Level 0 marks the skill as not learned, which adds a title suffix and the locked icon
        // style.
        if (_hero.GetSkillLevel(_skill) == 0)
        {
            skillTitleText += " " + GameEngine.Localization.GetTextForce("hero_window/skill_not_learned");
            GameUtils.SetLockedStyle(gameObject, "SkillIcon", true);
        }
        else
        {
            GameUtils.SetLockedStyle(gameObject, "SkillIcon", false);
        }
        Utils.SetText(gameObject, "SkillTitleText", skillTitleText);
    }

    private Hero _hero;

    private Skill _skill;

    /// <summary>
    /// The level at Init time; it is used only to choose the icon.
    /// </summary>
    private int _originalLevel;
}

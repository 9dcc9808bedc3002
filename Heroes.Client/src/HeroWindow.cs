/*
 * Lets the player spend skill points on the object returned by the profile hero's Clone() and
 * sends the changes as one SkillLevelUpRequest. InitHero builds a fresh request and creates a
 * SkillPanel for each capacity and secondary skill. Each panel reports +1 or -1 through
 * OnSkillLevelChanged, which records per-skill deltas and refreshes the buttons. After the request
 * is executed, the window rebuilds from the profile.
 */
using Heroes.Common.Balance.Skills;
using Heroes.Common.Game;
using Heroes.Common.Game.Hero;
using Heroes.Common.Operations;
using UnityEngine;

public class HeroWindow : Window
{
    public HeroWindow()
    {
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    public void Init()
    {
        InitHero();
        Utils.ApplyClickAction(gameObject, "ApplyButton", () =>
        {
            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(_skillsToLevelUpRequest);
            InitHero();
        });
    }

    SkillLevelUpRequest _skillsToLevelUpRequest;

    Hero _hero;

    void UpdateButtons()
    {
        var price = _skillsToLevelUpRequest.GetLevelUpPrice();

        // A zero price shows Apply. Any other price hides Apply and shows Reset, which
        // ApplyItemSpendAction binds to that price.
        Utils.SetVisible(gameObject, "ApplyButton", price.IsZero());
        Utils.SetVisible(gameObject, "ResetButton", !price.IsZero());

        Utils.ApplyItemSpendAction(gameObject, "ResetButton", price, () =>
        {
            GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(_skillsToLevelUpRequest);
            InitHero();
        });
    }

    void OnSkillLevelChanged(int skill, int levelChange)
    {
        int curLevel;
        // A skill missing from Ids reads as 0, so plus, plus, minus on one skill leaves a delta of
        // 1.
        _skillsToLevelUpRequest.Ids.TryGetValue(skill, out curLevel);
        _skillsToLevelUpRequest.Ids[skill] = curLevel + levelChange;
        // Apply stays usable only while some skill has a non-zero net change; undoing every step
        // disables it.
        bool anySkillWithNonZeroLevel = false;
        foreach (var val in _skillsToLevelUpRequest.Ids.Values)
        {
            if (val != 0)
            {
                anySkillWithNonZeroLevel = true;
                break;
            }
        }
        Utils.SetInteractable(gameObject, "ApplyButton", anySkillWithNonZeroLevel);

        UpdateButtons();
    }

    void InitHero()
    {
        // Each rebuild starts an empty request, so earlier deltas never carry over.
        _skillsToLevelUpRequest = new SkillLevelUpRequest();
        _skillsToLevelUpRequest.Ids = new SkillLevelUpRequest.MyDict();
        _hero = GameManager.NetworkConnection.PrivateProfile.Hero.Clone();

        var heroDescParent = Extensions.FindRec(transform, "HeroDescPanel").gameObject;
        var heroDescComponent = heroDescParent.RequireComponent<HeroDescription>();
        heroDescComponent.Init(_hero);

        var capacitySkills = Heroes.Common.Balance.Balance.SkillBalance.Data.FindAll(skill => skill.SkillType == SkillType.CapacitySkill);
        Utils.InstantiateFromPrefab(gameObject, string.Empty, "CapacitySkillPrefab", capacitySkills.Count, (id, skillObj) =>
        {
            var skillComp = skillObj.RequireComponent<SkillPanel>();
            skillComp.Init(_hero, capacitySkills[id], OnSkillLevelChanged);
        });

        var secondarySkills = Heroes.Common.Balance.Balance.SkillBalance.Data.FindAll(skill => skill.SkillType == SkillType.SecondarySkill);
        Utils.InstantiateFromPrefab(gameObject, string.Empty, "SecondarySkillPrefab", secondarySkills.Count, (id, skillObj) =>
        {
            var skillComp = skillObj.RequireComponent<SkillPanel>();
            skillComp.Init(_hero, secondarySkills[id], OnSkillLevelChanged);
        });

        Utils.SetInteractable(gameObject, "ApplyButton", false);
        UpdateButtons();
    }
}

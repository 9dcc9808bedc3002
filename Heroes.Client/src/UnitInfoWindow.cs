/*
 * Fills a unit or spell info window from balance data, either as a plain description or as a
 * preview of the next level's upgrade. Init is the entry point. It sets the title, icon and base
 * and cost stat rows on a StatHandler that compares the current level with the next, then builds
 * skill blocks through GetSkills. For non-spells, it also calls GetSkills for every level to find
 * the level at which each skill first appears, and marks those skills as masteries. AbilityHandler
 * collects its stats before any UI exists and only creates its panel when Show is called. When a
 * network object is given, Init finally hands an upgrade request and any already started contract
 * to the base window's Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Heroes.Common.Operations;
using Heroes.Common.Game;
using Heroes.Common.Game.Hero;
using Heroes.Common.Game.Map;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;

internal class UnitInfoWindow : StartContractBaseWindow
{
    public UnitInfoWindow()
    {
    }

    /// <summary>
    /// Builds one AbilityHandler per passive trait and per skill of unitBalance. Each handler is
    /// paired with the next level's data so that stats can show differences. For example, a unit at
    /// level 3 of 5 is compared with level 4; at level 5, Math.Min keeps 5, so the unit is compared
    /// with itself.
    /// </summary>
    private List<AbilityHandler> GetSkills(UnitBalanceData unitBalance, bool showUpgradeStats)
    {
        UnitBalanceData nextLevelUnitBalance = Heroes.Common.Balance.Balance.UnitsBalance.GetData(
            unitBalance.Type,
            Math.Min(
                unitBalance.Level + 1,
                Heroes.Common.Balance.Balance.UnitsBalance.GetMaxLevel(unitBalance.Type).Level));
        // If the lookup returns null, the unit itself becomes the comparison target, so handlers
        // never receive null next-level data.
        if (nextLevelUnitBalance == null)
        {
            nextLevelUnitBalance = unitBalance;
        }

        var abilities = new List<AbilityHandler>();

        // Handlers are appended in call order, so the order of the checks below is the order in
        // which the blocks appear.
        Func<string, AbilityHandler> addAbility = (abilityName) =>
        {
            var ability = new AbilityHandler(this, unitBalance, nextLevelUnitBalance, showUpgradeStats)
            {
                SkillName = abilityName,
            };
            abilities.Add(ability);
            return ability;
        };
        //Passive
        if (unitBalance.SplashDamageAmount > 0)
        {
            var skillHandler = addAbility("SplashDamage_" + unitBalance.SplashDamageType);
            // The difference is next level minus current, the same convention every stat in this
            // file uses.
            skillHandler.AddStat("SplashDamageAmount", u => u.SplashDamageAmount, (a, b) => b - a);
        }
        if (unitBalance.DamageAbsorberAuraPercent > 0)
        {
            var skillHandler = addAbility("DamageAbsorberAura");
            skillHandler.AddStat("DamageAbsorberAuraPercent", u => u.DamageAbsorberAuraPercent, (a, b) => b - a);
            skillHandler.AddStat("DamageAbsorberAuraMaxDamage", u => u.DamageAbsorberAuraMaxDamage, (a, b) => b - a);
        }
        // Only a target count of exactly 2 produces an ability; every other count adds nothing
        // here.
        if (unitBalance.TargetsCount == 2)
        {
            var skillHandler = addAbility("TargetsCount_2");
        }
        if (unitBalance.DoubleStrike)
        {
            var skillHandler = addAbility("DoubleStrike");
        }
        if (unitBalance.Ranging)
        {
            var skillHandler = addAbility("Ranging");
        }

        //Skills
        if (unitBalance.Skills != null)
        {
            // Unnamed skills get a key made from their index in the owning unit's Skills array and
            // the unit type, for example index 1 of type X gives "1_X". The key serves both as a
            // localization suffix and as the way to find the same skill in another level's data.
            Func<UnitSkill, string> getSkillName = skill =>
            {
                int index = Array.IndexOf(skill.Unit.Skills, skill);
                return string.IsNullOrEmpty(skill.Name) ? (index + "_" + skill.Unit.Type) : skill.Name;
            };
            // Linear search by that key in another level's skill list; it returns null when no
            // skill matches.
            Func<UnitBalanceData, string, UnitSkill> getSkill = (srcUnit, skillName) =>
            {
                for (int i = 0; i < srcUnit.Skills.Length; i++)
                {
                    if (getSkillName(srcUnit.Skills[i]) == skillName)
                    {
                        return srcUnit.Skills[i];
                    }
                }
                return null;
            };
            // A clone of the player's hero supplies hero-modified values, and a fresh hero with
            // default skills supplies the baseline; the two are passed as separate getters to each
            // stat.
            Hero hero = GameManager.NetworkConnection.PrivateProfile.Hero.Clone();
            Hero baseHero = new Hero();
            baseHero.SetupDefaultSkills();
            var unit = new Heroes.Common.Game.Unit(unitBalance);
            foreach (var skill in unitBalance.Skills)
            {
                var skillName = getSkillName(skill);
                var skillHandler = addAbility(skillName);
                for (int i = 0; i < skill.Effects.Length; i++)
                {
                    // The loop index is copied so each lambda captures this iteration's value; the
                    // lambdas run later, after i has reached Effects.Length.
                    var effect_id = i;
                    var effect_name = "effect_" + skill.Effects[effect_id].SpecialModifer;
                    // A spawn effect with no special modifier is labelled as a spawn rather than
                    // as "Nothing".
                    if (skill.Effects[effect_id].SpecialModifer == SpecialModifer.Nothing
                        && !string.IsNullOrEmpty(skill.Effects[effect_id].SpawnUnit))
                    {
                        effect_name = "effect_SpawnUnit";
                    }
                    // Effects with a physical or magic impact show the computed impact. Otherwise
                    // a magic school level filter is shown, unless it equals Int32.MaxValue, in
                    // which case no stat is added for it.
                    if (skill.Effects[effect_id].Impact != 0 || skill.Effects[effect_id].MagicImpact != 0)
                    {
                        skillHandler.AddStat(effect_name,
                            u => getSkill(u, skillName).Effects[effect_id].ComputeBaseSourceImpact(new Heroes.Common.Game.Unit(u), hero),
                            u => getSkill(u, skillName).Effects[effect_id].ComputeBaseSourceImpact(new Heroes.Common.Game.Unit(u), baseHero),
                            (a, b) => b - a);
                    }
                    else if (skill.Effects[effect_id].MagicSchoolLevelFilter != Int32.MaxValue)
                    {
                        skillHandler.AddStat(effect_name,
                            u => getSkill(u, skillName).Effects[effect_id].MagicSchoolLevelFilter,
                            u => getSkill(u, skillName).Effects[effect_id].MagicSchoolLevelFilter,
                            (a, b) => b - a);
                    }
                    // Cooldown and critical chance are checked independently of the branch above,
                    // so one effect can add up to three stats.
                    if (skill.Effects[effect_id].StatsModifier.Cooldown != 0)
                    {
                        skillHandler.AddStat("effect_Cooldown",
                            u => getSkill(u, skillName).Effects[effect_id].StatsModifier.Cooldown,
                            (a, b) => b - a);
                    }
                    if (skill.Effects[effect_id].StatsModifier.CriticalStrikeProbability != 0)
                    {
                        skillHandler.AddStat("effect_CriticalStrikeProbability",
                            u => getSkill(u, skillName).Effects[effect_id].StatsModifier.CriticalStrikeProbability,
                            (a, b) => b - a);
                    }
                }
                // Rounds are shown only when positive, using the same hero and base-hero pair as
                // the impact stats.
                if (skill.Rounds > 0)
                {
                    skillHandler.AddStat("Rounds",
                            u => getSkill(u, skillName).GetBaseModifiedRounds(new Heroes.Common.Game.Unit(u), hero),
                            u => getSkill(u, skillName).GetBaseModifiedRounds(new Heroes.Common.Game.Unit(u), baseHero),
                            (a, b) => b - a);
                }
            }
        }

        return abilities;
    }

    /// <summary>
    /// showUpgradeStats switches the window between describing the current level and previewing the
    /// next one; netObj may be null, in which case no upgrade contract is set up.
    /// </summary>
    public void Init(UnitBalanceData unit, bool showUpgradeStats, Heroes.Common.NetworkFramework.NetworkObject netObj, Action<ContractBase> onUpgradeStarted)
    {
        UnitBalanceData maxLevelUnit = Heroes.Common.Balance.Balance.UnitsBalance.GetMaxLevel(unit.Type);
        UnitBalanceData nextLevelUnit = Heroes.Common.Balance.Balance.UnitsBalance.GetData(
            unit.Type,
            Math.Min(
                unit.Level + 1,
                maxLevelUnit.Level));

        if (nextLevelUnit == null)
        {
            nextLevelUnit = unit;
        }

        string title = GameEngine.Localization.GetTextForce("unit_info_window/info_title");
        if (showUpgradeStats)
        {
            if (unit.UnitType == UnitType.Spell)
            {
                title = GameEngine.Localization.GetTextForce("unit_info_window/upgrade_spell_title");
            }
            else
            {
                title = GameEngine.Localization.GetTextForce("unit_info_window/upgrade_unit_title");
            }
        }
        // In upgrade mode the title shows the level being reached, for example level 2 gives 3.
        // Unlike nextLevelUnit, this value is not clamped to the maximum level.
        title = title.Replace("%level%", (showUpgradeStats ? unit.Level + 1 : unit.Level).ToString());
        title = title.Replace("%name%", GameEngine.Localization.GetTextForce("unit_" + unit.Type + "_name"));
        Utils.SetText(gameObject, "Title", title);

        // The icon shows the next level's data in upgrade mode and the current data otherwise.
        GameUtils.SetUnitIcon(transform.ForceFindRec("UnitIcon").gameObject, new Heroes.Common.Game.Unit(showUpgradeStats ? nextLevelUnit : unit), GameUtils.UnitIconType.Big);

        var statsPanel = transform.FindRec("BaseStats").gameObject.AddComponent<StatsPanel>();
        statsPanel.Init(showUpgradeStats);
        // In upgrade mode, cost rows share the base panel; otherwise they go to a separate
        // HireStats panel.
        var costPanel = statsPanel;
        if (!showUpgradeStats)
        {
            costPanel = transform.FindRec("HireStats").gameObject.AddComponent<StatsPanel>();
            costPanel.Init(showUpgradeStats);
        }

        // The skill template is hidden; AbilityHandler.Show creates visible copies of it.
        Utils.SetVisible(gameObject, "SkillPrefab", false);

        var statHandler = new StatHandler<UnitBalanceData>(this, unit, nextLevelUnit, showUpgradeStats);
        statHandler.AddStat(statsPanel, "Level", u => u.Level, (a, b) => b - a, true);
        statHandler.AddStat(statsPanel, "Hp", u => u.Hp, (a, b) => b - a, false, true);
        statHandler.AddStat(statsPanel, "EnergyAtStart", u => u.EnergyAtStart, (a, b) => b - a, false, true);
        statHandler.AddStat(statsPanel, "EnergyRestorePerTurn", u => u.EnergyRestorePerTurn, (a, b) => b - a, false, true);
        if (unit.AttackType != AttackType.None)
        {
            statHandler.AddStat(statsPanel, "AttackType", u => u.AttackType, (a, b) => b, false, true);
        }
        statHandler.AddStat(statsPanel, "Damage", u =>
            {
                // Damage becomes a "min-max" string, or null when DamageMax is 0. The difference
                // is taken field by field, so "10-15" against "12-18" gives "+ 2-3".
                return u.Stats.DamageMax > 0 ? u.Stats.DamageMin + "-" + u.Stats.DamageMax : null;
            }, (a, b) =>
            {
                var aa = a.Split('-');
                var bb = b.Split('-');
                return "+ " + (int.Parse(bb[0]) - int.Parse(aa[0])) + "-" + (int.Parse(bb[1]) - int.Parse(aa[1]));
            }, false, true);
        statHandler.AddStat(statsPanel, "Cooldown", u => u.Stats.Cooldown, (a, b) => b - a, false, true);
        statHandler.AddStat(statsPanel, "Loot", u => u.Loot, (a, b) => b - a, false, true);
        if (unit.BuildPrice != null)
        {
            // The price difference is built in a new ItemStorage by adding the next price and
            // subtracting the current one.
            statHandler.AddStat(costPanel, "HirePrice", u => u.BuildPrice, (a, b) => (new ItemStorage()).Add(b).Subtract(a), false, true);
            statHandler.AddStat(costPanel, "HireTime", u => u.BuildTime, (a, b) => b - a, false, true);
        }
        // Size sits with the base stats for spells and with the cost stats for units.
        if (unit.UnitType == UnitType.Spell)
        {
            statHandler.AddStat(statsPanel, "Size", u => u.Size, (a, b) => b - a, false, true);
        }
        else
        {
            statHandler.AddStat(costPanel, "Size", u => u.Size, (a, b) => b - a, false, true);
        }
        statHandler.Show();

        // Spells show their skills as they are, with no mastery detection.
        if (unit.UnitType == UnitType.Spell)
        {
            List<AbilityHandler> skillsHandler = GetSkills(unit, showUpgradeStats);
            foreach (var skillHandler in skillsHandler)
            {
                skillHandler.Show();
            }
        }
        else
        {
            List<AbilityHandler> skillsHandlerMax = GetSkills(maxLevelUnit, false);
            List<AbilityHandler> skillsHandler = GetSkills(unit, showUpgradeStats);

            var allMasteryHandlers = new Dictionary<AbilityHandler, int>();
            // Walks from the max level down to 2, comparing each level's skills with the level
            // below. A name missing one level down is first unlocked at this level, so it is
            // tagged Mastery and recorded with this level. A skill present at levels 3 to 5 is
            // recorded once, with level 3. Keys are distinct handler instances, so Add never meets
            // a duplicate.
            for (int i = maxLevelUnit.Level; i > 1; i--)
            {
                UnitBalanceData levelData = Heroes.Common.Balance.Balance.UnitsBalance.GetData(maxLevelUnit.Type, i);
                UnitBalanceData prevLevelData = Heroes.Common.Balance.Balance.UnitsBalance.GetData(maxLevelUnit.Type, i - 1);
                var skillsHandler_i = GetSkills(levelData, false);
                var prevLevelSkills = GetSkills(prevLevelData, false);
                foreach (var nextSkill in skillsHandler_i)
                {
                    if (prevLevelSkills.Find(u => u.SkillName == nextSkill.SkillName) == null)
                    {
                        nextSkill.SkillType = "Mastery";
                        allMasteryHandlers.Add(nextSkill, levelData.Level);
                    }
                }
            }

            // The upgrade preview adds only masteries unlocked exactly at the next level. Each one
            // replaces any same-named entry and moves to the end of the list.
            if (showUpgradeStats)
            {
                foreach (var masteryHandler in allMasteryHandlers)
                {
                    if (masteryHandler.Value == nextLevelUnit.Level)
                    {
                        var skill = masteryHandler.Key;
                        skillsHandler.RemoveAll(u => u.SkillName == skill.SkillName);
                        skillsHandler.Add(skill);
                    }
                }
            }
            else
            {
                // The info view lists every mastery at the end. Those needing a higher level than
                // the unit's are marked unavailable, so they show a notice instead of stats.
                foreach (var masteryHandler in allMasteryHandlers)
                {
                    var skill = masteryHandler.Key;
                    if (unit.Level < masteryHandler.Value)
                    {
                        skill.Available = false;
                    }
                    skillsHandler.RemoveAll(u => u.SkillName == skill.SkillName);
                    skillsHandler.Add(skill);
                }
            }

            foreach (var skillHandler in skillsHandler)
            {
                skillHandler.Show();
            }
        }

        Utils.SetTextId(gameObject, "DescText", "unit_" + unit.Type + "_desc");

        if (netObj != null)
        {
            // The request targets the next level's type, and FindAlreadyStarted looks up an
            // upgrade already running for this object, so the base window can show either state.
            var request = new StartUnitUpgradeRequest() { Id = netObj.NetId, UnitType = nextLevelUnit.Type };
            var contract = request.FindAlreadyStarted(GameManager.NetworkConnection, netObj);
            Init(request, contract, onUpgradeStarted);
        }
    }

    /// <summary>
    /// One skill block in the window. Stats are registered on its own StatHandler, with the panel
    /// supplied later by Show.
    /// </summary>
    private class AbilityHandler
    {
        public Window Wnd;
        public UnitBalanceData Unit;
        public UnitBalanceData NextLevelUnit;

        public string SkillName { get; set; }
        public string SkillType { get; set; }
        public bool Available { get; set; }
        public StatHandler<UnitBalanceData> StatHandler
        {
            get
            {
                return _statsHandler;
            }
        }

        private StatsPanel _statsPanel;
        private StatHandler<UnitBalanceData> _statsHandler;
        private GameObject _rootObj;
        private bool _showOnlyUpgradeData;

        public AbilityHandler(Window wnd, UnitBalanceData unit, UnitBalanceData nextLevelUnit, bool showOnlyUpgradeData)
        {
            Wnd = wnd;
            Unit = unit;
            NextLevelUnit = nextLevelUnit;
            SkillType = "Ability";
            SkillName = "not_available";
            Available = true;
            _showOnlyUpgradeData = showOnlyUpgradeData;

            _statsHandler = new StatHandler<UnitBalanceData>(wnd, unit, nextLevelUnit, _showOnlyUpgradeData);
        }
        public void AddStat<T>(string name, Func<UnitBalanceData, T> getStatFn, Func<T, T, T> getDiffFn, Action<GameObject> onCreated = null, bool forceHideDifference = false)
        {
            // The panel is passed as a lambda because _statsPanel is assigned only in Show, and
            // the getter reads the field at that point. This overload passes null for the
            // base-hero getter.
            _statsHandler.AddStat(() => _statsPanel, name, getStatFn, null, getDiffFn, onCreated, forceHideDifference, true);
        }

        public void AddStat<T>(string name, Func<UnitBalanceData, T> getStatFn, Func<UnitBalanceData, T> getBaseHeroStat,
            Func<T, T, T> getDiffFn, Action<GameObject> onCreated = null, bool forceHideDifference = false)
        {
            _statsHandler.AddStat(() => _statsPanel, name, getStatFn, getBaseHeroStat, getDiffFn, onCreated, forceHideDifference, true);
        }

        public void Show()
        {
            // In upgrade mode, a block whose handler reports Empty is not created at all.
            if (_showOnlyUpgradeData && _statsHandler.Empty)
            {
                return;
            }

            _rootObj = Utils.Instantiate(Wnd.gameObject, "SkillPrefab");

            _statsPanel = _rootObj.transform.FindRec("Stats").gameObject.AddComponent<StatsPanel>();
            _statsPanel.Init(_showOnlyUpgradeData);
            // Spell blocks hide the title. Unit blocks get a tooltip with the skill description
            // and localized name and type labels.
            if (Unit.UnitType == UnitType.Spell)
            {
                Utils.SetVisible(_rootObj, "Title", false);
            }
            else
            {
                Utils.ApplyClickAction(_rootObj, "Title", () =>
                {
                    var rt = _rootObj.transform.FindRec("Title").GetComponent<RectTransform>();
                    ToolTipWindow.Show(Wnd, rt, GameEngine.Localization.GetTextForce("skill_" + SkillName + "_desc"), "TB");
                });
                Utils.SetText(_rootObj, "SkillName", GameEngine.Localization.GetTextForce("skill_" + SkillName));
                Utils.SetText(_rootObj, "SkillType", GameEngine.Localization.GetTextForce("skill_" + SkillType));
            }

            // Stats are shown only for available skills; unavailable ones show the availability
            // text instead.
            if (Available)
            {
                _statsHandler.Show();
                Utils.SetVisible(_rootObj, "SkillAvailableText", false);
            }
            else
            {
                Utils.SetVisible(_rootObj, "SkillAvailableText", true);
            }
        }
    }
}

/*
 * Lets the player pick a spell in battle. SpellsButton opens a panel with magic school tabs, and
 * each tab lists spells from the profile's available unit upgrades. Clicking an unlocked,
 * affordable spell hides the panel, shows that spell's icon as the selection and passes it to the
 * callback given to Init. Init must run before use: it wires the tab buttons and the spells
 * button, then hides the panel. SetTab rebuilds the list each time and remembers the tab, so
 * reopening the panel shows that tab again.
 */
using System.Collections.Generic;
using System;

using System.Linq;
using Heroes.Common.Balance;
using Heroes.Client.NetworkClient;
using Heroes.Common.Game;

public class SelectSpellPanel : UnityEngine.MonoBehaviour
{
    
    /// <summary>
    /// Set by Init and called only after a spell passes every check in the click handler.
    /// </summary>
    private Action<Unit> _callback;
    private UnityEngine.GameObject _selectedCell;
    /// <summary>
    /// Buttons for the current tab; SetTab replaces them, and GetSpellParent searches them by name.
    /// </summary>
    List<UnityEngine.GameObject> _spells = new List<UnityEngine.GameObject>();
    private Unit _selectedSpell;

    /// <summary>
    /// Reopened by DoShow; SetTab treats None as a school filter like any value except All.
    /// </summary>
    private MagicSchool _lastTab = MagicSchool.None;

    

    public SelectSpellPanel()
    {

    }

    public Unit SelectedSpell
    {
        get { return _selectedSpell; }
    }

    public void SelectSpell(Unit spell)
    {
        _selectedSpell = spell;

        // Choosing a spell hides the panel and shows its icon; null only hides the icon, as DoShow
        // does when the panel opens.
        if (spell != null)
        {
            Hide();
            Utils.SetVisible(gameObject, "SelectedSpellIcon", true);
            var iconGo = transform.ForceFindRec("SelectedSpellIcon").gameObject;
            GameUtils.SetUnitIcon(iconGo, spell, GameUtils.UnitIconType.Small);
            GameEngine.SoundManager.PlaySound("BattleMisc/select_unit");
        }
        else
            Utils.SetVisible(gameObject, "SelectedSpellIcon", false);
    }

    public void Hide()
    {
        DoHide();
    }

    private void DoShow()
    {
        Utils.SetVisible(gameObject, "SelectSpellPanel", true);
        Utils.SetVisible(gameObject, "SchoolsButtonsParent", true);
        SetTab(_lastTab);
        // Opening the panel clears the previous selection.
        SelectSpell(null);
    }
    private void DoHide()
    {
        Utils.SetVisible(gameObject, "SelectSpellPanel", false);
        Utils.SetVisible(gameObject, "SchoolsButtonsParent", false);
    }

    public UnityEngine.GameObject GetSchoolButtonParent(MagicSchool enumValue)
    {
        var SchoolParent = transform.ForceFindRec("SchoolsButtonsParent");
        // Each school's button is the child named after the enum value; a school without one
        // returns null, and Init skips it.
        var result = SchoolParent.FindRec(enumValue.ToString());
        if (result != null)
            return result.gameObject;
        else
            return null;
    }
    public UnityEngine.GameObject GetSpellParent(string spellName)
    {
        foreach (var SpellParent in _spells)
        {
            // SetTab names each spell button after the spell's balance Type.
            if (SpellParent.name == spellName)
                return SpellParent;
        }
        return null;
    }

    public void Init(Action<Unit> onSpellSelected)
    {
        _callback = onSpellSelected;
        var selectSpellPanel = transform.ForceFindRec("SelectSpellPanel");

        // Every MagicSchool name is tried, so only schools with a matching child get a tab.
        foreach (var schoolName in Enum.GetNames(typeof(MagicSchool)))
        {
            MagicSchool enumValue = (MagicSchool)Enum.Parse(typeof(MagicSchool), schoolName);

            var SchoolParent = GetSchoolButtonParent(enumValue);
            if (SchoolParent != null)
            {
                Utils.ApplyClickAction(SchoolParent.gameObject, () =>
                { 
                    SetTab(enumValue);
                });
                var toggle = SchoolParent.GetComponent<UnityEngine.UI.Toggle>();
                // Every school toggle starts off.
                toggle.isOn = false;
            }
        }

        var spellsButton = Utils.ApplyClickAction(gameObject, "SpellsButton", () =>
        {
            // During the initial tutorial, magic is refused with a popup and the panel stays
            // hidden.
            if (GameManager.TutorialManager.ShouldShowTutorial(global::TutorialId.Initial))
            {
                GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_cant_use_magic"), 2.0f);
                Hide();
                return;
            }
            DoShow();
        });

        // The panel stays hidden until SpellsButton is clicked.
        Hide();
    }


    
    private void SetTab(Heroes.Common.Balance.MagicSchool school)
    {
        // The old buttons are destroyed and the list is replaced before the new tab is built.
        foreach (var Obj in _spells)
            Utils.Destroy(Obj);
        _lastTab = school;
        _spells = new List<UnityEngine.GameObject>();

        var netConnection = GameManager.NetworkConnection;
        var spells = new Dictionary<Unit, bool>();
        var unitsUpgrades = netConnection.PrivateProfile.GetAvailableUnitsUpgrades();
        foreach (var uu in unitsUpgrades)
        {
            if (uu.Value.UnitBalanceData.UnitType != UnitType.Spell)
                continue ;
            if (school != MagicSchool.All)
                if (uu.Value.UnitBalanceData.MagicSchool != school)
                    continue;
            // Maps each matching spell to whether it is unlocked; the All tab skips the school
            // filter.
            spells[new Unit(uu.Value.UnitBalanceData)] = uu.Value.Unlocked;
        }
        var spellsKeys = new List<Unit>(spells.Keys);
        // Unlocked spells come first: false compares below true, so negating the result puts true
        // first, and ties fall back to the balance sort order.
        spellsKeys.Sort((left, right) =>
        {
            int cmp = spells[left].CompareTo(spells[right]);
            if (cmp != 0)
                return cmp * (-1);
            // now speels unlocked more important than not unlocked
            return Balance.UnitsBalance.GetSortOrder(left.BalanceData, right.BalanceData);
        });

        // Makes one prefab instance per spell, with index i following the sorted key list, so
        // button order matches the sort.
        Utils.InstantiateFromPrefab(gameObject, string.Empty, "SpellPrefab", spells.Count, (int i, UnityEngine.GameObject obj) =>
        {
            _spells.Add(obj);
            var spell = spellsKeys[i];
            bool unlocked = spells[spell];

            obj.name = spell.BalanceData.Type;

            GameUtils.SetUnitIcon(obj, spell, GameUtils.UnitIconType.Small);
            Utils.SetVisible(obj, "BackgroundUnlocked", unlocked);
            Utils.SetVisible(obj, "BackgroundLocked", !unlocked);
            Utils.SetVisible(obj, "TextsUnlocked", unlocked);
            Utils.SetVisible(obj, "TextsLocked", !unlocked);
            GameUtils.SetLockedStyle(obj, "Icon", !unlocked);

            Utils.SetTextId(obj, "NameText", spell.GetName());
            Utils.SetText(obj.transform.ForceFindRec("SpellPrice").gameObject, "Count", spell.BalanceData.Size.ToString());
            Utils.SetText(obj, "LevelText", GameEngine.Localization.GetTextForce("battle_window/spell_level").Replace("%level%", spell.BalanceData.Level.ToString()));
            
            Utils.ApplyClickAction(obj, () =>
            {
             
                // The checks run in order: locked, SpellsAvailable at 0, then SpellPoints below
                // the spell's Size. The first failure shows its popup and nothing is selected.
                if (!unlocked)
                    GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_spell_is_no_available"), 2.0f);
                else if (netConnection.BattleLogic.MyPlayerLogic.SpellsAvailable == 0)
                    GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_not_enough_spell_rounds"), 2.0f);
                else if (netConnection.BattleLogic.MyPlayerLogic.SpellPoints < spell.BalanceData.Size)
                    GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_not_enough_spell_points"), 2.0f);
                else
                {
                    SelectSpell(spell);
                    // The callback runs after SelectSpell, so when it fires the panel is already
                    // hidden and the icon is shown.
                    _callback(spell);
                }
            });
        });
    }
}

/*
 * Window listing the units a building type can unlock, one element per unit, each showing upgrade
 * state and progress. Init collects the unit types unlocked at the type's max level, skips premium
 * units the profile has not activated, groups them into units, weapons and sorted spells, and
 * creates an element for each. UpdateView runs at Init and on every OnUpdate, giving each element
 * the profile's available upgrades and all active UpgradeUnitComponent contracts. Each element
 * shows the next level of its unit type and decides whether it is locked, at max level or
 * upgradable. On click it either shows a popup explaining the lock or opens the unit info window
 * that starts the upgrade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using static Heroes.Common.Game.PrivateProfile;

public class UnitsUpgradeWindowElement : MonoBehaviour {
    /// <summary>
    /// The unit handed in by the window, built from the max-level unlock list. Its type is the key
    /// into the upgrades dictionary, and its level marks the max-level case.
    /// </summary>
    private Unit _highestLevel;
    private UnitsUpgradeWindow _parentWnd;
    private Action<ContractBase> _onUpgradeStarted;
    private Unit _unit;
    /// <summary>
    /// Null until the panels are first laid out, and set back to null when the shown unit changes,
    /// so the next UpdateView redraws the locked and upgrade panels.
    /// </summary>
    private bool? _locked;
    private bool _maxLevel;
    private bool _upgradeAvailable;
    private UnitUpgrade _unitState;
    private MapObjectData _lockedReason;

    public void Init(UnitsUpgradeWindow parentWnd, Unit highestLevel, Action<ContractBase> onUpgradeStarted) {
        _parentWnd = parentWnd;
        _highestLevel = highestLevel;
        _onUpgradeStarted = onUpgradeStarted;
        gameObject.ApplyClickAction("InfoButton", () =>
            GameManager.WindowManager.Create<UnitInfoWindow>("Windows/UnitInfoWindow", wnd => {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Init(_unit.BalanceData, false, null, contract => { });
                _parentWnd.RegisterLink(wnd);
            })
        );
        // The click checks conditions in order: max level, type still locked, then upgrade not yet
        // available. Each blocking case shows a two-second error popup only when a building level
        // explaining it was found; otherwise the click does nothing.
        gameObject.ApplyClickAction(() => {
            if (_maxLevel) {
                if (_lockedReason != null) {
                    GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameUtils.GetMapObjectTextFromTextId("popup_message_max_level_reached", _lockedReason), 2f);
                }
            } else if (!_unitState.Unlocked) {
                if (_lockedReason != null) {
                    GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, "popup_message_%unit_type%_is_locked".GetUnitTextId(_unitState.UnitBalanceData).GetMapObjectTextFromTextId(_lockedReason), 2f);
                }
            } else if (!_upgradeAvailable) {
                if (_lockedReason != null) {
                    GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, "popup_message_building_required".GetMapObjectTextFromTextId(_lockedReason), 2f);
                }
            } else {
                GameManager.WindowManager.Create<UnitInfoWindow>("Windows/UnitInfoWindow", wnd => {
                    wnd.IsDeleteOnStop = true;
                    wnd.IsModal = true;
                    wnd.Run();
                    // The shown unit is the next level, so the info window gets the level below
                    // it, never below 1; for example, state level 2 shows level 3 and opens level
                    // 2. The upgrade flag and the building's network object let the window start
                    // the contract, which is reported through _onUpgradeStarted.
                    wnd.Init(Balance.UnitsBalance.GetData(_unit.BalanceData.Type, Mathf.Max(1, _unit.BalanceData.Level - 1)), true, _parentWnd.TypeLevel.NetObject, _onUpgradeStarted);
                    _parentWnd.RegisterLink(wnd);
                });
            }
        });
    }

    public void UpdateView(Dictionary<string, UnitUpgrade> availableUnitsUpgrades, List<UpgradeUnitComponent> activeContracts) {
        // Needs an entry for the unit's type in availableUnitsUpgrades; a missing key throws.
        _unitState = availableUnitsUpgrades[_highestLevel.BalanceData.Type];
        Unit unit = new Unit(_unitState.UnitBalanceData);
        // An unlocked type shows its next level, capped at the type's max level; a locked type
        // shows its current balance data.
        if (_unitState.Unlocked) {
            unit = new Unit(Balance.UnitsBalance.GetData(_unitState.UnitBalanceData.Type, Mathf.Min(_unitState.UnitBalanceData.Level + 1, Balance.UnitsBalance.GetMaxLevel(_unitState.UnitBalanceData.Type).Level)));
        }
        // An upgrade is available only while the current level is below the state's MaxLevel.
        _upgradeAvailable = _unitState.UnitBalanceData.Level < _unitState.MaxLevel;
        if (_unit != unit) {
            gameObject.SetUnitIcon(unit, GameUtils.UnitIconType.Big);
            _unit = unit;
            _locked = null;
        }
        bool locked = !_unitState.Unlocked || !_upgradeAvailable;
        // True when the current level equals the level of the unit handed in by the window.
        _maxLevel = _unitState.UnitBalanceData.Level == _highestLevel.BalanceData.Level;
        UpgradeUnitComponent activeContract = null;
        // Only a contract whose TargetUnitLevel equals the shown unit counts as this element's
        // running upgrade.
        foreach (var contract in activeContracts) {
            if (contract.TargetUnitLevel == unit) {
                activeContract = contract;
                break;
            }
        }
        // Panel visibility and locked texts are rebuilt only when the locked state changes or the
        // shown unit was replaced.
        if (_locked != locked) {
            gameObject.SetVisible("UpgradePanel", !locked);
            gameObject.SetVisible("LockedPanel", locked);
            gameObject.SetLockedStyle("Icon", false);
            if (locked) {
                _lockedReason = GetLockedReason(unit);
                // At max level both panels are hidden. Otherwise the locked text explains either a
                // locked type or a missing building, and stays unchanged when no reason was found.
                if (_maxLevel) {
                    gameObject.SetVisible("LockedPanel", false);
                } else if (_lockedReason != null) {
                    if (!_unitState.Unlocked) {
                        gameObject.SetLockedStyle("Icon", true);
                        gameObject.SetText("LockedText", "popup_message_%unit_type%_is_locked".GetUnitTextId(_unitState.UnitBalanceData).GetMapObjectTextFromTextId(_lockedReason));
                    } else if (!_upgradeAvailable) {
                        gameObject.SetText("LockedText", "popup_message_building_required".GetMapObjectTextFromTextId(_lockedReason));
                    }
                }
            }
            _locked = locked;
        }
        // The price shows only for an unlocked, upgradable unit with no upgrade running; the
        // progress bar and time left show while a matching contract runs.
        gameObject.SetVisible("Price", !locked && activeContract == null);
        gameObject.SetItemStorage("Price", unit.BalanceData.UpgradePrice, GameManager.NetworkConnection.PrivateProfile.Items);
        gameObject.SetVisible("UpgradeProgress", activeContract != null);
        if (activeContract != null) {
            var progressObj = gameObject.SetProgress("UpgradeProgress", activeContract.GetProgress());
            progressObj.SetText("Text", Utils.FormatTime(activeContract.GetTimeLeft()));
        }
    }

    /// <summary>
    /// Scans every TypeLevelComponent in the profile's map. For types whose max level unlocks any
    /// units, it checks each balance level from the current one up to the max, looking for a level
    /// whose UnitsUnlock includes this unit's balance data. Returns that level's data, or null when
    /// none matches.
    /// </summary>
    private MapObjectData GetLockedReason(Unit unit) {
        MapObjectData ret = null;
        List<TypeLevelComponent> typeLevelSamples = GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.FindComponents<TypeLevelComponent>();
        foreach (var typeLevel in typeLevelSamples) {
            var maxLevel = Balance.MapObjectsCommonBalance.GetMaxLevel(typeLevel.BalanceData.Type);
            if (maxLevel.UnitsUnlock != null) {
                for (int level = typeLevel.BalanceData.Level; level <= maxLevel.Level; level++) {
                    MapObjectData data = Balance.MapObjectsCommonBalance.GetData(typeLevel.BalanceData.Type, level);
                    if (data.UnitsUnlock == null) {
                        continue;
                    }
                    foreach (var unitType in data.UnitsUnlock) {
                        UnitBalanceData unitData = Balance.UnitsBalance.GetData(unitType);
                        if (unitData == unit.BalanceData) {
                            ret = data;
                            break;
                        }
                    }
                    if (ret != null) {
                        break;
                    }
                }
            }
        }
        return ret;
    }
}

public class UnitsUpgradeWindow : Window {
    private TypeLevelComponent _typeLevel;
    private List<UnitsUpgradeWindowElement> _units;
    
    public TypeLevelComponent TypeLevel { get { return _typeLevel; } }

    public void Init(TypeLevelComponent typeLevel, Action<ContractBase> onUpgradeStarted) {
        _typeLevel = typeLevel;
        gameObject.SetTextId("Title", "units_upgrade_window/" + typeLevel.BalanceData.Type + "_title");
        var maxLevel = Balance.MapObjectsCommonBalance.GetMaxLevel(typeLevel.BalanceData.Type);
        _units = new List<UnitsUpgradeWindowElement>();
        List<Unit> units = new List<Unit>();
        List<Unit> weapons = new List<Unit>();
        List<Unit> spells = new List<Unit>();
        // Units come from the type's max-level UnitsUnlock list, so every unit the building can
        // ever unlock gets an element.
        foreach (var type in maxLevel.UnitsUnlock) {
            Unit unit = new Unit(type);
            // Premium units appear only once the profile has an activation state for their type.
            if (Balance.ShopBalance.IsPremiumUnit(unit.BalanceData.Type) &&
                GameManager.NetworkConnection.PrivateProfile.UnitActivationStates.Find(x => x.UnitType == unit.BalanceData.Type) == null) {
                continue;
            }
            if (unit.BalanceData.UnitType == UnitType.Weapon) {
                weapons.Add(unit);
            } else if (unit.BalanceData.UnitType == UnitType.Spell) {
                spells.Add(unit);
            } else {
                units.Add(unit);
            }
        }
        gameObject.InstantiateFromPrefab("UnitsPanel", "UnitPrefab", units.Count, (i, obj) => {
            Unit unit = units[i];
            var el = obj.RequireComponent<UnitsUpgradeWindowElement>();
            el.Init(this, unit, onUpgradeStarted);
            _units.Add(el);
        });
        gameObject.InstantiateFromPrefab("WeaponsPanel", "UnitPrefab", weapons.Count, (i, obj) => {
            Unit unit = weapons[i];
            var el = obj.RequireComponent<UnitsUpgradeWindowElement>();
            el.Init(this, unit, onUpgradeStarted);
            _units.Add(el);
        });
        // Only spells are sorted, by the balance sort order; units and weapons keep the order of
        // the unlock list.
        spells.Sort((left, right) => Balance.UnitsBalance.GetSortOrder(left.BalanceData, right.BalanceData));
        gameObject.InstantiateFromPrefab("SpellsPanel", "UnitPrefab", spells.Count, (i, obj) => {
            Unit unit = spells[i];
            var el = obj.RequireComponent<UnitsUpgradeWindowElement>();
            el.Init(this, unit, onUpgradeStarted);
            _units.Add(el);
        });
        UpdateView();
    }

    private void UpdateView() {
        var availableUnitsUpgrades = GameManager.NetworkConnection.PrivateProfile.GetAvailableUnitsUpgrades();
        var activeContracts = GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.FindComponents<UpgradeUnitComponent>();
        foreach (var el in _units) {
            el.UpdateView(availableUnitsUpgrades, activeContracts);
        }
    }

    protected override void OnInitialize() {
        base.OnInitialize();
    }

    /// <summary>
    /// Refreshes every element on each update, which keeps progress bars and remaining times
    /// current.
    /// </summary>
    protected override void OnUpdate() {
        base.OnUpdate();
        UpdateView();
    }
    public override void Stop() {
        base.Stop();
        // Unused assets are unloaded after the window has stopped.
        GameEngine.Instance().UnloadUnusedAssets();
    }
}

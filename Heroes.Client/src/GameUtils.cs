/*
 * Static UI helpers that fill Unity game objects with localized text, sprites and materials for
 * contracts, units, map objects, players, clans and leagues. Most methods look up text through
 * GameEngine.Localization, replace placeholders such as %level% or %name%, and write the result
 * into named child objects through SetText, SetSprite and SetVisible. Sprite lookups try a
 * specific name first and fall back to a more generic one when SetSprite returns false. Helpers
 * that need server data ask a NetworkConnection for it and finish in a callback, so their results
 * can arrive after the call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Client.NetworkClient;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using UnityEngine;
using UnityEngine.UI;

internal static class GameUtils
{
    /// <summary>
    /// Queues a full-screen tutorial whose message is the localized text for id. Once the window is
    /// shown, its Text child is typed out by a TextTyper and the Content sprite is set to id plus
    /// "_background". onFinished is handed to the tutorial as its finish callback.
    /// </summary>
    public static void ShowStoryTutorial(string id, Action onFinished = null)
    {
        var desc = new TutorDesc
        {
            Scene = "FullscreenTutorialWindow/FullscreenTutorialWindow",
            Message = GameEngine.Localization.GetTextForce(id),
            OnShowed = (wnd) =>
            {
                var comp = wnd.transform.ForceFindRec("Text").gameObject.RequireComponent<TextTyper>();
                // The window stops only when the typer raises OnFinished, which happens when the
                // player clicks past the end of the text.
                comp.OnFinished += () => { wnd.Stop(); };
                comp.PlayAnimation();
                wnd.gameObject.SetSprite("Content", id + "_background");
            },
            OnFinish = onFinished
        };

        GameManager.TutorialManager.ShowTutorial(desc);
    }

    /// <summary>
    /// Locked content gets the LockedTonemap material; passing a null material puts back the
    /// default look.
    /// </summary>
    public static void SetLockedStyle(GameObject obj, bool locked)
    {
        if (locked)
            obj.SetMaterial("LockedTonemap");
        else
            obj.SetMaterial((Material)null);
    }

    public static void SetLockedStyle(this GameObject obj, string path, bool locked)
    {
        if (locked)
            obj.SetMaterial(path, "LockedTonemap");
        else
            obj.SetMaterial(path, (Material)null);
    }

    /// <summary>
    /// Only building upgrades, army hires and unit upgrades get an icon; any other contract leaves
    /// obj unchanged. Building and hire contracts take the icon from the map object's
    /// TypeLevelComponent balance data, and unit upgrades use the target unit level as a small
    /// icon.
    /// </summary>
    public static void SetContractIcon(GameObject obj, ContractBase contract)
    {
        if (contract is UpgradeBuildingComponent || contract is HireArmyComponent)
        {
            var typeLevel = contract.NetObject.GetComponent<TypeLevelComponent>();
            SetMapObjectIcon(obj, "Icon", typeLevel.BalanceData);
        }
        else if (contract is UpgradeUnitComponent)
        {
            var upgradeUnit = (UpgradeUnitComponent)contract;
            SetUnitIcon(obj, upgradeUnit.TargetUnitLevel, UnitIconType.Small);
        }
    }

    /// <summary>
    /// Art keyed by Edid takes priority over art keyed by Type. The result of the fallback call is
    /// not checked.
    /// </summary>
    public static void SetMapObjectIcon(GameObject obj, string path, MapObjectData balanceData)
    {
        // if not found just set Type_icon
        if (!obj.SetSprite(path, balanceData.Edid + "_icon"))
            obj.SetSprite(path, balanceData.Type + "_icon");
    }

    /// <summary>
    /// textId is a format string whose {0} receives the contract type key; for example
    /// "contract_{0}_title" with "hire_army" looks up "contract_hire_army_title".
    /// </summary>
    public static string GetTextForContract(string textId, string contractType)
    {
        return GameEngine.Localization.GetTextForce(string.Format(textId, contractType));
    }

    /// <summary>
    /// Maps a contract to its type key, and unit upgrades whose target is a spell use
    /// "upgrade_spell". Any other contract returns an empty string without any lookup.
    /// </summary>
    public static string GetTextForContract(string textId, ContractBase contract)
    {
        if (contract is UpgradeBuildingComponent)
        {
            return GetTextForContract(textId, "upgrade_building");
        }
        else if (contract is UpgradeUnitComponent)
        {
            var upgradeUnit = (contract as UpgradeUnitComponent);
            if (upgradeUnit.TargetUnitLevel.BalanceData.UnitType == UnitType.Spell)
            {
                return GetTextForContract(textId, "upgrade_spell");
            }
            else
            {
                return GetTextForContract(textId, "upgrade_unit");
            }
        }
        else if (contract is HireArmyComponent)
        {
            return GetTextForContract(textId, "hire_army");
        }

        return string.Empty;
    }

    public static string GetMapObjectTextFromTextId(this string textId, MapObjectData balanceData)
    {
        var text = GameEngine.Localization.GetTextForce(textId);
        return GetMapObjectTextFromText(text, balanceData);
    }

    /// <summary>
    /// For a template "%name% %level%" and level 3, %level% becomes "3" and %name% becomes the
    /// localized "map_object_&lt;Type&gt;" text.
    /// </summary>
    public static string GetMapObjectTextFromText(string text, MapObjectData balanceData)
    {
        text = text.Replace("%level%", balanceData.Level.ToString());
        text = text.Replace("%name%", GameEngine.Localization.GetTextForce("map_object_" + balanceData.Type));
        return text;
    }

    public static string GetMapObjectUpgradeTitleText(MapObjectData balanceData)
    {
        // Reads balance data for the same type at Level + 1, so the title names the level the
        // upgrade leads to; a level 4 object gets a level 5 title.
        return GetMapObjectTextFromTextId("map_object_window/upgrade_title", Balance.MapObjectsCommonBalance.GetData(balanceData.Type, balanceData.Level + 1));
    }

    /// <summary>
    /// Only ids that contain %unit_type% are rewritten. The placeholder becomes the lowercased
    /// UnitType name, so "tip_%unit_type%" for a spell becomes "tip_spell". If that id has no text,
    /// the "unit" variant is returned instead, without checking that it exists.
    /// </summary>
    public static string GetUnitTextId(this string textId, UnitBalanceData balanceData)
    {
        if (textId.Contains("%unit_type%"))
        {
            var specialTextId = textId.Replace("%unit_type%", balanceData.UnitType.ToString().ToLowerInvariant());
            if (!GameEngine.Localization.HasTextId(specialTextId))
                specialTextId = textId.Replace("%unit_type%", UnitType.Unit.ToString().ToLowerInvariant());

            return specialTextId;
        }

        return textId;
    }

    /// <summary>
    /// Resolves the id through GetUnitTextId, then replaces %level% and %name%, using the localized
    /// "unit_&lt;Type&gt;_name".
    /// </summary>
    public static string GetUnitText(string textId, UnitBalanceData balanceData)
    {
        var text = GameEngine.Localization.GetTextForce(GetUnitTextId(textId, balanceData));

        text = text.Replace("%level%", balanceData.Level.ToString());
        text = text.Replace("%name%", GameEngine.Localization.GetTextForce("unit_" + balanceData.Type + "_name"));

        return text;
    }

    public enum UnitIconType
    {
        Small,
        Big,
    }

    /// <summary>
    /// Tries "&lt;small|big&gt;/&lt;name&gt;_&lt;level&gt;" first and then
    /// "&lt;small|big&gt;/&lt;name&gt;"; for example Big, "knight" and 2 try "big/knight_2" and
    /// then "big/knight". Returns false only when neither sprite could be set.
    /// </summary>
    private static bool SetUnitIconWithLevel(GameObject obj, string name, int level, UnitIconType iconType)
    {
        var windowIdendifier = iconType.ToString().ToLowerInvariant() + "/" + name;
        var leveledWindowIdentifier = windowIdendifier + "_" + level;

        if (obj.SetSprite(leveledWindowIdentifier))
            return true;

        if (obj.SetSprite(windowIdendifier))
            return true;

        return false;
    }

    /// <summary>
    /// Shorthand for a friendly unit with no army slot.
    /// </summary>
    public static void SetUnitIcon(GameObject obj, Unit unit, UnitIconType iconType)
    {
        SetUnitIcon(obj, unit, iconType, null, false);
    }

    /// <summary>
    /// The same, called on the object with named slotData and isEnemy (ArmyCell); the order of the
    /// two differs from the overload below only so that both can stand.
    /// </summary>
    public static void SetUnitIcon(this GameObject obj, Unit unit, UnitIconType iconType, bool isEnemy = false, ArmySlotsBalance.Data slotData = null)
    {
        SetUnitIcon(obj, unit, iconType, slotData, isEnemy);
    }

    /// <summary>
    /// Draws the unit art into the "Icon" child and its level badge into "LevelIcon".
    /// </summary>
    public static void SetUnitIcon(GameObject obj, Unit unit, UnitIconType iconType, ArmySlotsBalance.Data slot, bool enemy)
    {
        var iconObj = obj.transform.ForceFindRec("Icon").gameObject;

        var type = unit.BalanceData.Type;
        // Wall types get a slot suffix because each slot has its own art. slot.X is zero-based, so
        // X = 0 gives "_slot1".
        if (type.Contains(Balance.UnitsBalance.WallName))
        {
            if (slot != null)
                type += "_slot" + (slot.X + 1);
            // wall doesnt have slot - give 3 default
            else
                type += "_slot" + 3;
        }

        // Enemies prefer "mob_"-prefixed art, and fall back to the regular type art only when
        // neither the levelled nor the plain mob sprite exists.
        if (enemy)
        {
            var enemyName = "mob_" + type;

            if (!SetUnitIconWithLevel(iconObj, enemyName, unit.BalanceData.Level, iconType))
                SetUnitIconWithLevel(iconObj, type, unit.BalanceData.Level, iconType);
        }
        else
        {
            SetUnitIconWithLevel(iconObj, type, unit.BalanceData.Level, iconType);
        }

        // The level badge is made visible even when the icon lookups above failed.
        obj.SetVisible("LevelIcon", true);
        // set unit_level_{lvl} or wall_level_{lvl}
        var levelSpriteName = (unit.BalanceData.UnitType == UnitType.Fortification ? "wall_level_" : "unit_level_") + unit.BalanceData.Level;
        obj.SetSprite("LevelIcon", levelSpriteName);
    }

    /// <summary>
    /// Treats text as a localization id and uses it as is when the lookup comes back empty. Each
    /// variable's key is then replaced, as a literal substring, by its value, and null values are
    /// skipped. Other values are passed through ProcessText, and the raw value is kept when that
    /// returns empty.
    /// </summary>
    public static void AutoCompleteText(NetworkConnection netConnection, string text, List<KeyValuePair<string, object>> variables, Action<string> onText)
    {
        var result = GameEngine.Localization.GetText(text);
        if (string.IsNullOrEmpty(result))
            result = text;

        if (variables != null)
        {
            foreach (var variable in variables)
            {
                if (variable.Value == null)
                    continue;

                var varName = variable.Key;

                // Keys that contain "userId" hold a player id, which the server resolves to a
                // name. That replacement happens only in the callback, which calls onText again
                // with the result at that moment. So onText fires once at the end and once more
                // for each userId name that arrives. long.Parse throws if the value is not a whole
                // number.
                if (varName.Contains("userId"))
                {
                    netConnection.RequestPlayerName(long.Parse(variable.Value.ToString()), GetPlayerNameRequest.PlayerInfoLevel.Basic, (info) =>
                    {
                        result = result.Replace(varName, info.Name);
                        onText(result);
                    },false);
                }
                else
                {
                    var curText = variable.Value.ToString();
                    var processed = GameEngine.Localization.ProcessText(curText);
                    if (!string.IsNullOrEmpty(processed)) curText = processed;
                    result = result.Replace(variable.Key, curText);
                }
            }
        }

        onText(GameEngine.Localization.ProcessText(result));
    }

    /// <summary>
    /// Blanks the player fields first, with the name showing "...", then asks for basic player info
    /// and fills the fields when it arrives. The root check skips filling if the object was
    /// destroyed in the meantime, but onInfo is still called.
    /// </summary>
    public static void SetPlayerInfo(NetworkConnection connection, GameObject root, long playerId, Action<PlayerInfo> onInfo = null)
    {
        root.SetText("PlayerName", "...");
        root.SetText("ClanName", string.Empty);
        root.SetText("HeroLevel", string.Empty);
        root.SetText("TownhallLevel", string.Empty);
        root.SetText("PlayerLevel", string.Empty);
        root.SetText("LastLoginTime", string.Empty);
        var ratingObj = root.transform.ForceFindRec("Rating").gameObject;
        ratingObj.SetText("Count", string.Empty);

        connection.RequestPlayerName(playerId, GetPlayerNameRequest.PlayerInfoLevel.Basic, (info) =>
        {
            if (root)
                SetPlayerInfo(root, connection, info);
            if (onInfo != null)
                onInfo(info);
        },false);
    }

    /// <summary>
    /// Fills the player card from info; every field is found by child name.
    /// </summary>
    public static void SetPlayerInfo(GameObject root, NetworkConnection connection, PlayerInfo info)
    {
        if (!root)
            return;

        root.SetText("PlayerName", info.Name);
        if (string.IsNullOrEmpty(info.ClanName))
            root.SetText("ClanName", GameEngine.Localization.GetTextForce("not_in_clan"));
        else
            root.SetText("ClanName", info.ClanName);
        root.SetText("HeroLevel", info.HeroLevel.ToString());
        root.SetText("TownhallLevel", info.TownhallLevel.ToString());

        // info.HeroLevel may be 0 for some reasons
        if (info.HeroLevel == 0)
            info.HeroLevel = GameManager.NetworkConnection.PrivateProfile.Hero.Level;

        // The HeroLevel field above shows the raw value, so only PlayerLevel gets the fallback to
        // the local player's hero level. The fallback is written into info itself, so later
        // readers of info see the changed level.
        root.SetText("PlayerLevel", info.HeroLevel.ToString());

        // Rating is optional here, while the request overload finds it with ForceFindRec.
        var ratingTransform = root.transform.FindRec("Rating");
        if (ratingTransform != null)
            ratingTransform.gameObject.SetText("Count", info.Score.ToString());
        if (info.IsOnline)
        {
            root.SetTextId("LastTimeInGame", "player_state_online");
        }
        else
        {
            // Elapsed time is the connection's current think time minus LastTimeInGame converted
            // from seconds. The formatted span fills %value% of past_message_time, and that text
            // in turn fills %time% of last_time_in_game_prefix.
            var elapsedTime = connection.CurrentThinkTime - Heroes.Common.NetworkFramework.Time.FromSeconds(info.LastTimeInGame);

            var time = Utils.FormatElapsedTime(elapsedTime);
            var timeText = GameEngine.Localization.GetTextForce("past_message_time");
            timeText = timeText.Replace("%value%", time);

            var fullTimeText = GameEngine.Localization.GetTextForce("last_time_in_game_prefix");
            fullTimeText = fullTimeText.Replace("%time%", timeText);

            root.SetText("LastTimeInGame", fullTimeText);
        }

        // Without Statistics, the league, clan, raid, defence, PvP and achievement fields are left
        // as they were.
        if (info.Statistics != null)
        {
            root.SetText("League", GameEngine.Localization.GetTextForce(string.Format("league_{0}_title", info.Statistics.League)));
            // The clan rows are shown only when the player has clan data, and hidden otherwise.
            if (info.Statistics.ClanData != null)
            {
                root.SetVisible("ClanRating", true);
                root.SetVisible("ClanRole", true);
                root.SetVisible("ClanUnitsDonated", true);

                var clanRatingTransform = root.transform.FindRec("ClanRating");
                if (clanRatingTransform != null)
                    clanRatingTransform.gameObject.SetText("Count", info.Statistics.ClanData.ClanInfo.Summary.Score.ToString());
                root.SetText("ClanRole", GameEngine.Localization.GetTextForce("clan_role_" + info.Statistics.ClanData.Role.ToString()));
                root.SetText("ClanUnitsDonated", info.Statistics.ClanData.TotalDonatedUnits.ToString());
            }
            else
            {
                root.SetVisible("ClanRating", false);
                root.SetVisible("ClanRole", false);
                root.SetVisible("ClanUnitsDonated", false);
            }
            root.SetText("RaidCount", info.Statistics.RaidCount.ToString());
            root.SetText("RaidWonCount", info.Statistics.RaidWonCount.ToString());
            // Win rates are rounded percentages of won over total: 7 won of 9 raids gives 77.8,
            // shown as "78%". A zero total shows "0" instead of dividing.
            if (info.Statistics.RaidCount > 0)
                root.SetText("RaidRating", string.Format("{0}%", Mathf.RoundToInt((((float)info.Statistics.RaidWonCount) / info.Statistics.RaidCount) * 100)));
            else
                root.SetText("RaidRating", "0");
            root.SetText("DefenceCount", info.Statistics.DefenceCount.ToString());
            root.SetText("DefenceWonCount", info.Statistics.DefenceWonCount.ToString());
            if (info.Statistics.DefenceCount > 0)
                root.SetText("DefenceRating", string.Format("{0}%", Mathf.RoundToInt((((float)info.Statistics.DefenceWonCount) / info.Statistics.DefenceCount) * 100)));
            else
                root.SetText("DefenceRating", "0");

            root.SetText("OnlinePvpCount", info.Statistics.OnlinePvpCount.ToString());
            root.SetText("OnlinePvpWonCount", info.Statistics.OnlinePvpWonCount.ToString());
            if (info.Statistics.OnlinePvpCount > 0)
                root.SetText("OnlinePvpRating", string.Format("{0}%", Mathf.RoundToInt((((float)info.Statistics.OnlinePvpWonCount) / info.Statistics.OnlinePvpCount) * 100)));
            else
                root.SetText("OnlinePvpRating", "0");

            // Creates one AchievementPrefab instance per achievement. The callback's id indexes
            // Achievements, and each instance gets that quest's title.
            root.InstantiateFromPrefab(string.Empty, "AchievementPrefab", info.Statistics.Achievements.Count, (id, obj) =>
            {
                var quest = Balance.QuestBalance.GetData(info.Statistics.Achievements[id]);

                obj.SetText(quest.Logic.GetTitleText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization), true);
            });
        }
    }
    /// <summary>
    /// Counts above 99 are capped: 150 shows "99+" and 99 shows "99".
    /// </summary>
    public static void SetNotifierText(GameObject obj, int count)
    {
        if (count > 99)
            obj.SetText("NotifierText", "99+");
        else
            obj.SetText("NotifierText", count.ToString());
    }

    /// <summary>
    /// Plays at most one sound: the first entry with a positive amount decides, and the loop then
    /// stops. Gold and premium currency have their own sounds, consumables share a generic one, and
    /// any other first item plays nothing.
    /// </summary>
    public static void PlayRewardSound(ItemStorage reward)
    {
        foreach (var itm in reward.Items)
        {
            if (itm.Value > 0)
            {
                if (itm.Key is CurrencyItem)
                {
                    var currencyType = (CurrencyItem)itm.Key;
                    if (itm.Key == CurrencyItem.Gold)
                        GameEngine.SoundManager.PlaySound("General/collect_gold");
                    else if (itm.Key == CurrencyItem.Premium)
                        GameEngine.SoundManager.PlaySound("General/collect_gems");
                }
                else if (itm.Key is ConsumableItem)
                {
                    var consumableType = (ConsumableItem)itm.Key;
                    GameEngine.SoundManager.PlaySound("General/reward");
                }
                break;
            }
        }
    }

    /// <summary>
    /// Gets the InputField and the InputFieldValidation on obj through RequireComponent, then
    /// initializes the validator with the connection and field type and returns it.
    /// </summary>
    public static InputFieldValidation SetupInputFieldValidation(NetworkConnection netConnection, GameObject obj, string inputFieldType)
    {
        var inputField = obj.RequireComponent<InputField>();
        var valComp = inputField.gameObject.RequireComponent<InputFieldValidation>();
        valComp.Initialize(netConnection, inputFieldType);

        return valComp;
    }

    /// <summary>
    /// Members shows "&lt;UsersCount&gt;/&lt;MaxUsersCount&gt;", for example "12/50". Attack and
    /// defence wins fill %value% in their localized templates.
    /// </summary>
    public static void SetClanInfo(GameObject obj, ClanInfo clanInfo)
    {
        obj.SetText("ClanName", clanInfo.Settings.Name);
        obj.SetText("ClanSlogan", clanInfo.Settings.Slogan);
        obj.SetText("ClanRules", clanInfo.Settings.Rules);
        obj.SetText("ClanType", GameEngine.Localization.GetTextForce("clan_type_" + clanInfo.Settings.Type));
        obj.SetText("Score", clanInfo.Summary.Score.ToString());
        obj.SetText("Members", clanInfo.UsersCount + "/" + clanInfo.MaxUsersCount);
        obj.SetText("AttacksWon", GameEngine.Localization.GetTextForce("rating_attacks_won").Replace("%value%", clanInfo.Summary.AttacksWon.ToString()));
        obj.SetText("DefencesWon", GameEngine.Localization.GetTextForce("rating_defences_won").Replace("%value%", clanInfo.Summary.DefencesWon.ToString()));
    }

    /// <summary>
    /// The loop looks for the next league that is open, or simply the next one when
    /// showFullScoreRange is set. If one is found, the range runs from this league's ScoreToEnter
    /// to one below the entry score of league leagueId + 1, so entry scores of 1000 and 1500 give
    /// 1000 to 1499. Otherwise an open-ended range is shown.
    /// </summary>
    public static void SetLeagueInfo(GameObject root, int leagueId, bool showFullScoreRange)
    {
        var leagueName = GameEngine.Localization.GetTextForce(string.Format("league_{0}_title", leagueId));
        root.SetText("League", leagueName);

        // leagueId indexes Leagues directly, so it must be within range.
        var leagueParams = Balance.CommonBalance.LeagueBalance.Leagues[leagueId];
        LeagueParams nextLeagueParams = null;

        for (var i = leagueId + 1; i < Balance.CommonBalance.LeagueBalance.Leagues.Count; i++)
        {
            var curLeagueParams = Balance.CommonBalance.LeagueBalance.Leagues[i];
            if (curLeagueParams.IsOpened || showFullScoreRange)
            {
                nextLeagueParams = curLeagueParams;
                break;
            }
        }

        if (nextLeagueParams != null && (showFullScoreRange || nextLeagueParams.IsOpened))
        {
            var nextLeague = Balance.CommonBalance.LeagueBalance.Leagues[leagueId + 1];
            var text = GameEngine.Localization.GetTextForce("league_window/score_range");
            text = text.Replace("%cur%", leagueParams.ScoreToEnter.ToString());
            text = text.Replace("%next%", (nextLeague.ScoreToEnter - 1).ToString());
            root.SetText("Score", text);
        }
        else
        {
            var text = GameEngine.Localization.GetTextForce("league_window/score_range_end");
            text = text.Replace("%cur%", leagueParams.ScoreToEnter.ToString());
            root.SetText("Score", text);
        }

        // The closed note shows only for leagues that are not opened.
        root.SetVisible("LeagueClosedText", !leagueParams.IsOpened);
    }

    /// <summary>
    /// Gives an empty name at once when the group has no id. Otherwise it tries
    /// "game_events/&lt;TextName&gt;/group_name/&lt;Group&gt;" and falls back to the event-wide
    /// group_name text. Variables are filled through AutoCompleteText, so onResult can fire more
    /// than once.
    /// </summary>
    public static void GetGameEventGroupName(GameEventData data, GameEventGroup group, Action<string> onResult)
    {
        if (string.IsNullOrEmpty(group.Group))
        {
            onResult(string.Empty);
            return;
        }

        var textId = GameEngine.Localization.GetText(string.Format("game_events/{0}/group_name/{1}", data.TextName, group.Group));

        if (!GameEngine.Localization.IsTextValid(textId))
            textId = GameEngine.Localization.GetTextForce(string.Format("game_events/{0}/group_name", data.TextName));

        AutoCompleteText(GameManager.NetworkConnection, textId, group.TextVariables, result =>
        {
            onResult(result);
        });
    }

    /// <summary>
    /// Premium shop units sort first: true.CompareTo(false) is 1, and the sign flip makes it -1,
    /// which puts a premium left unit ahead. Units within the same group use the units balance
    /// order.
    /// </summary>
    public static int SortOrder(UnitBalanceData left, UnitBalanceData right)
    {
        var isLeftPremiumUnit = Balance.ShopBalance.IsPremiumUnit(left.Type);
        var isRightPremiumUnit = Balance.ShopBalance.IsPremiumUnit(right.Type);
        if (isLeftPremiumUnit != isRightPremiumUnit)
            return isLeftPremiumUnit.CompareTo(isRightPremiumUnit) * -1;

        return Balance.UnitsBalance.GetSortOrder(left, right);
    }
}

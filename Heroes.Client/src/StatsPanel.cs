/*
 * Lays out stat rows in a UI panel, either reusing a child named after the stat or cloning a
 * hidden StatPrefab. AddStat filters out null and zero values, and in upgrade mode also rows that
 * have no difference. It then makes each row clickable and records it in Stats. ConvertToString
 * turns a value into text through an optional localized "stat_<name>_value" pattern, whose markers
 * choose the placeholder, the sign handling and integer rounding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Time = Heroes.Common.NetworkFramework.Time;

class StatsPanel : MonoBehaviour
{
    /// <summary>
    /// Original prints the value as it is, WithSign prefixes "+" to positive values, and Absolute
    /// drops the sign.
    /// </summary>
    enum FormatType
    {
        Original,
        WithSign,
        Absolute
    }

    bool _showUpgradeStats = false;
    List<GameObject> _stats = new List<GameObject>();
    public List<GameObject> Stats { get { return _stats; } }
    public bool ShowUpgradeStats { get { return _showUpgradeStats; } }

    public void Init(bool showUpgradeStats)
    {
        // Every child under the prefab's parent is hidden, including the prefab and any pre-placed
        // rows; CreateStat activates the ones it uses.
        GameObject statPrefab = transform.FindRec("StatPrefab").gameObject;
        statPrefab.SetActive(false);
        for (int i = 0; i < statPrefab.transform.parent.childCount; i++)
            statPrefab.transform.parent.GetChild(i).gameObject.SetActive(false);

        _showUpgradeStats = showUpgradeStats;
    }

    public GameObject AddStat(StatsPanelItem stat, Action<GameObject> onClick)
    {
        if(stat.Value == null)
            return null;

        // проверим на default, чтобы не выводить в список дефолтные статы
        try
        {
            // Strings are excluded first, because a non-numeric string would throw
            // FormatException, which is not caught. Other values without a numeric conversion
            // throw InvalidCastException and are still shown.
            if (!(stat.Value is string) && Convert.ToDecimal(stat.Value, CultureInfo.InvariantCulture) == 0)
                return null;
        }
        catch (InvalidCastException) { }

        GameObject statObj = null;

        if (_showUpgradeStats)
        {
            // In upgrade mode a row needs a difference. The difference is shown in parentheses,
            // with a sign, after the value unless ForceHideDifference is set.
            if(stat.Difference == null)
                return null;

            statObj = CreateStat(stat);
            if(!stat.ForceHideDifference)
                Utils.SetText(statObj, "AddValue", string.Format("({0})", ConvertToString(stat.Name, stat.Difference, true)));
        }
        else
        {
            statObj = CreateStat(stat);
        }

        if(statObj != null)
        {
            // Adds a Button if one is missing, so the click action has something to bind to.
            statObj.RequireComponent<Button>();
            Utils.ApplyClickAction(statObj, () => { onClick(statObj); });
            _stats.Add(statObj);
            return statObj;
        }

        return null;
    }

    private GameObject CreateStat(StatsPanelItem stat)
    {
        // A child already named after the stat is reused in place. Otherwise StatPrefab is cloned
        // and placed under the prefab's parent, and SetParent(…, false) keeps the prefab's local
        // layout.
        var statInPanel = transform.FindRec(stat.Name);
        GameObject statObj = null;

        if(statInPanel == null)
        {
            statInPanel = transform.FindRec("StatPrefab");
            statObj = GameObject.Instantiate(statInPanel.gameObject);
        }
        else
        {
            statObj = statInPanel.gameObject;
        }

        statObj.name = stat.Name;
        statObj.SetActive(true);
        statObj.transform.SetParent(statInPanel.parent, false);
        
        Utils.SetVisible(statObj, "Icon", !string.IsNullOrEmpty(stat.Icon));
        Utils.SetSprite(statObj, "Icon", stat.Icon);
        Utils.SetTextId(statObj, "Name", "stat_" + stat.Name);
        Utils.SetText(statObj, "Value", ConvertToString(stat.Name, stat.Value, stat.WithSign));
        // AddValue is cleared so that a reused row does not keep an old difference.
        Utils.SetText(statObj, "AddValue", string.Empty);

        if (stat.HeroGainValue != null)
        {
            Utils.SetText(statObj, "HeroGainValue", string.Format("({0})", ConvertToString(stat.Name, stat.HeroGainValue, true)));
            Utils.SetVisible(statObj, "HeroGainValue", true);
        }
        else
            Utils.SetVisible(statObj, "HeroGainValue", false);

        return statObj;
    }

    string ConvertToString(string name, object value, bool withSign)
    {
        string valueStr = string.Empty;

        FormatType format = FormatType.Original;
        if (withSign)
            format = FormatType.WithSign;

        string localizedFormat = GameEngine.Localization.GetText("stat_" + name + "_value");
        if (!string.IsNullOrEmpty(localizedFormat))
        {
            // "@int" rounds the value to an int first, so a decimal then takes the primitive
            // branch: with the pattern "@int", 2.7m prints "3".
            if (localizedFormat.Contains("@int"))
                value = Convert.ToInt32(value, CultureInfo.InvariantCulture);

            // "@sign" wins over "@abs" when both appear, and only the chosen marker is removed
            // from the text.
            if(localizedFormat.Contains("@sign"))
            {
                format = FormatType.WithSign;
                localizedFormat = localizedFormat.Replace("@sign", string.Empty);
            }
            else if(localizedFormat.Contains("@abs"))
            {
                format = FormatType.Absolute;
                localizedFormat = localizedFormat.Replace("@abs", string.Empty);
            }

            valueStr = localizedFormat;
        }

        if (value is decimal)
        {
            // Decimals default to percent: 0.15 becomes "15%", or "+15%" with a sign.
            // ToString("0.######") keeps up to six decimals with no trailing zeros.
            if(string.IsNullOrEmpty(valueStr))
                valueStr = "@percent";

            decimal decimalValue = (decimal)value;

            if (format == StatsPanel.FormatType.Absolute)
                decimalValue = Math.Abs(decimalValue);

            decimal percents = decimalValue * 100;
            string valuePercent = string.Format("{0}%", percents.ToString("0.######"));

            valueStr = valueStr.Replace("@percent", valuePercent);

            // The "+" goes in front of the whole formatted text, not just the number; zero and
            // negative values get none.
            if (format == FormatType.WithSign && decimalValue > 0)
                valueStr = "+" + valueStr;
        }
        else if (value.GetType().IsPrimitive)
        {
            if(string.IsNullOrEmpty(valueStr))
                valueStr = "@int";

            decimal convertedValue = Convert.ToDecimal(value, CultureInfo.InvariantCulture);

            if (format == FormatType.Absolute)
                convertedValue = Math.Abs(convertedValue);

            // When no pattern is found, integers print as plain numbers.
            valueStr = valueStr.Replace("@int", convertedValue.ToString());

            if (format == FormatType.WithSign && convertedValue > 0)
                valueStr = "+" + valueStr;
        }
        else if (value is Time)
        {
            if(string.IsNullOrEmpty(valueStr))
                valueStr = "@time";

            int seconds = ((Time)value).Seconds;

            if (format == FormatType.Absolute)
                seconds = Math.Abs(seconds);

            valueStr = valueStr.Replace("@time", Utils.FormatTime(Time.FromSeconds(seconds)));

            if (format == FormatType.WithSign && seconds > 0)
                valueStr = "+" + valueStr;
        }
        else
        {
            // Any other type prints through ToString, with no pattern substitution.
            valueStr = value.ToString();
        }

        return valueStr;
    }
}

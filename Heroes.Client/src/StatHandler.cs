/*
 * Gathers stat rows that compare a current and a next level of balance data, and draws them later.
 * Each AddStat call reads the values at once and queues a closure. Show runs the queued closures
 * in the order they were added, and each one fetches its panel and adds a row. Empty reports
 * whether anything was queued, so a caller can skip a section that has no stats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;

internal class StatHandler<BalanceDataType>
{
    private Window _wnd;
    private BalanceDataType _curLevel;
    private BalanceDataType _nextLevel;
    private bool _showUpgradeStatsOnly;
    /// <summary>
    /// Deferred row builders, filled by AddStat and run by Show.
    /// </summary>
    private List<Action> _showTexts = new List<Action>();

    public StatHandler(Window wnd, BalanceDataType curLevel, BalanceDataType nextLevel, bool showUpgradeStatsOnly)
    {
        _wnd = wnd;
        _curLevel = curLevel;
        _nextLevel = nextLevel;
        _showUpgradeStatsOnly = showUpgradeStatsOnly;
    }

    public bool Empty { get { return _showTexts.Count == 0; } }

    public void Show()
    {
        foreach (var showAction in _showTexts)
            showAction();
    }

    public void AddStat<T>(StatsPanel statsPanel, string name, Func<BalanceDataType, T> getStatFn, Func<T, T, T> getDiffFn,
        bool forceHideDifference = false, bool showTooltip = true)
    {
        // Short form: a fixed panel, with no base-hero comparison and no creation callback.
        AddStat(() => { return statsPanel; }, name, getStatFn, null, getDiffFn, null, forceHideDifference, showTooltip);
    }

    public void AddStat<T>(Func<StatsPanel> getStatsPanelFn, string name, Func<BalanceDataType, T> getStatFn,
        Func<BalanceDataType, T> getBaseHeroStatFn, Func<T, T, T> getDiffFn, Action<GameObject> onCreated = null,
        bool forceHideDifference = false, bool showTooltip = true)
    {
        // A null current value skips the stat entirely; for value types this check never fires.
        T stat = getStatFn(_curLevel);
        if (stat == null)
            return;

        object heroGainStat = null;
        // The hero gain is set only when both functions are given and the base value differs from
        // the current one. It is then getDiffFn(base, current).
        if(getBaseHeroStatFn != null && getDiffFn != null)
        {
            T baseStat = getBaseHeroStatFn(_curLevel);
            if(!baseStat.Equals(stat))
                heroGainStat = getDiffFn(baseStat, stat);
        }

        T nextLevelStat = getStatFn(_nextLevel);

        var wnd = _wnd;

        // In upgrade-only mode, a stat whose next-level value equals the current one is not
        // queued.
        if (_showUpgradeStatsOnly && nextLevelStat.Equals(stat))
            return;

        _showTexts.Add(() =>
        {
            // The panel is resolved when Show runs, not when the stat is added, so the panel may
            // be created after this call.
            var statsPanel = getStatsPanelFn();

            // The panel's ShowUpgradeStats decides whether the next-level or the current value is
            // shown. The difference is getDiffFn(current, next), or default(T) when no function is
            // given.
            AddStat(statsPanel, name, statsPanel.ShowUpgradeStats ? (object)nextLevelStat : (object)stat, heroGainStat, (object)(getDiffFn != null ? getDiffFn(stat, nextLevelStat) : default(T)),
            onCreated, (obj) =>
            {
                if (showTooltip)
                {
                    var icon = obj.transform.ForceFindRec("Value").GetComponent<RectTransform>();
                    // The tooltip text comes from the "stat_<name>_desc" key and is anchored to
                    // the row's Value child.
                    ToolTipWindow.Show(wnd, icon, GameEngine.Localization.GetTextForce("stat_" + name + "_desc"), "TB");
                }
            }, false, forceHideDifference);
        });
    }

    private void AddStat(StatsPanel statsPanel, string statName, object value, object heroGainValue, object difference,
        Action<GameObject> onCreated, Action<GameObject> onClick, bool withSign = false, bool forceHideDifference = false)
    {
       if(value == null)
            return;

        // An ItemStorage becomes one row per item, each with that item's icon and count. Without a
        // matching difference storage, the item's own count is used as the difference.
        if(value is ItemStorage)
        {
            foreach(var item in (value as ItemStorage).Items)
            {
                ItemStorage heroGain = heroGainValue as ItemStorage;
                ItemStorage diff = difference as ItemStorage;

                GameObject obj = statsPanel.AddStat(new StatsPanelItem()
                {
                    Icon = item.Key.GetIcon(),
                    Name = statName,
                    Value = item.Value,
                    HeroGainValue = (heroGain != null) ? (int?)heroGain.GetItemCount(item.Key) : null,
                    Difference = (diff != null) ? (int?)diff.GetItemCount(item.Key) : (int?)item.Value,
                }, onClick);

                if (onCreated != null)
                    onCreated(obj);
            }
        }
        else
        {
            // Enum values are shown as the localized text for "stat_<EnumTypeName>_<value>".
            if (value is Enum)
                value = GameEngine.Localization.GetTextForce("stat_" + value.GetType().Name + "_" + value.ToString());

            GameObject obj = statsPanel.AddStat(new StatsPanelItem()
            {
                Icon = string.Empty,
                Name = statName,
                Value = value,
                HeroGainValue = heroGainValue,
                Difference = difference,
                WithSign = withSign,
                ForceHideDifference = forceHideDifference
            }, onClick);

            if (onCreated != null)
                onCreated(obj);
        }
    }
    
}

/*
 * Builds the league rewards list from balance data: one league block per configured league, each
 * with an optional bonus-loot badge and one row per reward place holding that place's items.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Heroes.Common.Ratings;

public class LeagueRewardsWindow : Window
{
	protected override void OnInitialize() {
		base.OnInitialize();
	}

	public override void Run() {
		base.Run();
	}

	public void Init() {
		Utils.InstantiateFromPrefab(gameObject, null, "LeaguePrefab", Balance.CommonBalance.LeagueBalance.Leagues.Count, (leagueId, leagueObj) => {
            GameUtils.SetLeagueInfo(leagueObj, leagueId, true);

			LeagueParams league = Balance.CommonBalance.LeagueBalance.Leagues[leagueId];
			if (league.BonusLootPercent > 0.0m) {
				var bonusLootPanel = Utils.SetVisible(leagueObj, "BonusLootPanel", true);
				// BonusLootPercent is a fraction: 0.15 shows as "+15%", and 0.125 as "+12.5%"
				// since the format drops trailing zeros.
				Utils.SetText(bonusLootPanel, "Count", "+" + (league.BonusLootPercent * 100.0m).ToString("0.####") + "%");
			} else {
				Utils.SetVisible(leagueObj, "BonusLootPanel", false);
			}

			Utils.InstantiateFromPrefab(leagueObj, null, "PlacePrefab", league.Rewards.Count, (id, placeObj) => {
				// Place ids are zero-based, so the first reward row shows 1.
				Utils.SetText(placeObj, "PlaceText", (id + 1).ToString());
				Utils.SetItemStorage(placeObj, "Reward", league.Rewards[id].Items, null, false, this);
			});
		});
	}
}

/*
 * Builds the info and upgrade views of a map building: its stats, the things it unlocks and its
 * description. InitInfoPanel and InitUpgradePanel set the title and icon, then call InitStats in
 * current-level mode or current-versus-next-level mode. InitUpgradePanel first hands a
 * StartUpgradeRequest for this building to the base Init, and shows a town hall requirement when
 * the base-condition check reports one. InitStats reads current, next and max-level balance data
 * and feeds the stats to a StatHandler. It then lists other buildings the town hall unlocks and
 * the units or spells this level unlocks, and sets the description text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Balance = Heroes.Common.Balance.Balance;
using MapObjectData = Heroes.Common.Balance.MapObjectData;
using UnitBalanceData = Heroes.Common.Balance.UnitBalanceData;
using UnitType = Heroes.Common.Balance.UnitType;
using ItemStorage = Heroes.Common.Game.ItemStorage;
using StartUpgradeRequest = Heroes.Common.Operations.StartUpgradeRequest;

public class MapObjectInfoWindow : StartContractBaseWindow
{
	private MapObject _mapObject;

	/// <summary>
	/// Returns a dictionary holding one entry, keyed "donate_request_size".
	/// </summary>
	private Dictionary<string, object> ExtractStats(MapObjectData mapObject)
    {
        Dictionary<string, object> obj = new Dictionary<string, object>();
		obj.Add("donate_request_size", mapObject.DonateRequestSize);
        return obj;
    }

	private void InitStats(Heroes.Common.Game.Map.TypeLevelComponent typeLevel, bool showUpgradeStats)
	{
		MapObjectData curLevelObj = typeLevel.BalanceData;
		// The next level is capped at the type's max level. For example, a level 5 building with
		// max level 5 gets level 5 again, so at max level the current and next data are the same.
		MapObjectData nextLevelObj = Balance.MapObjectsCommonBalance.GetData(curLevelObj.Type, Mathf.Min(curLevelObj.Level + 1, Balance.MapObjectsCommonBalance.GetMaxLevel(curLevelObj.Type).Level));
		MapObjectData maxLevelObj = Balance.MapObjectsCommonBalance.GetMaxLevel(curLevelObj.Type);

		Dictionary<string, object> curStatVariables = ExtractStats(curLevelObj);
		Dictionary<string, object> nextStatVariables = ExtractStats(nextLevelObj);
		Dictionary<string, object> maxStatVariables = ExtractStats(maxLevelObj);
		
		// Each call adds a new StatsPanel component to this window's object and initializes it
		// with the mode flag.
		StatsPanel statsPanel = gameObject.AddComponent<StatsPanel>();
		statsPanel.Init(showUpgradeStats);

		// May be null for buildings without a boost; the ProductionPerHour selector below checks
		// for that.
		Heroes.Common.Game.Map.BoostComponent boostComponent = typeLevel.NetObject.GetComponent<Heroes.Common.Game.Map.BoostComponent>();

		StatHandler<MapObjectData> handler = new StatHandler<MapObjectData>(this, curLevelObj, nextLevelObj, showUpgradeStats);

		// The Level row is added only for types that have more than one level.
		if (Balance.MapObjectsCommonBalance.GetMaxLevel(curLevelObj.Type).Level > 1)
		{
			// Difference is next minus current, e.g. level 3 to 4 shows 1.
			handler.AddStat(statsPanel, "Level", u => u.Level, (a, b) => b - a, true, false);
		}

		// While a boost is running (BoostEndTime later than CurrentThinkTime), the first selector
		// multiplies production by BoostMultiplier, otherwise by 1. The second selector reads the
		// raw values. The difference is built on a new ItemStorage as Add(next) then
		// Subtract(current), so neither side is the receiver.
		handler.AddStat(() => statsPanel, "ProductionPerHour", u => u.ProductionPerHour != null ? u.ProductionPerHour.Clone().Multiply(boostComponent != null && boostComponent.BoostEndTime > boostComponent.CurrentThinkTime ? boostComponent.BoostMultiplier : 1) : null, u => u.ProductionPerHour, (a, b) => new ItemStorage().Add(b).Subtract(a), null, false, true);
		handler.AddStat(statsPanel, "ProductionCapacity", u => u.ProductionCapacity, (a, b) => new ItemStorage().Add(b).Subtract(a), false, true);
		handler.AddStat(statsPanel, "Capacity", u => u.Capacity, (a, b) => new ItemStorage().Add(b).Subtract(a), false, true);

		// Type-specific rows are chosen by comparing the balance type string.
		if (curLevelObj.Type == "order_castle")
		{
			handler.AddStat(statsPanel, "DonateRequestSize", u => u.DonateRequestSize, (a, b) => b - a, false, true);
		}

		if (curLevelObj.Type == "fort")
		{
			handler.AddStat(statsPanel, "ArmyCapacity", u => u.ArmyCapacity, (a, b) => b - a, false, true);

			// Wall health comes from the unit named WallName + "_" + WallLevelUnlock. For example,
			// WallLevelUnlock 3 looks up WallName_3.
			handler.AddStat(statsPanel, "WallHealth", u => Balance.UnitsBalance.GetData(Balance.UnitsBalance.WallName + "_" + u.WallLevelUnlock).Hp, (a, b) => b - a, false, true);
		}

		if (curLevelObj.Type == "arena")
		{
			handler.AddStat(statsPanel, "BetAmount", u => u.OnlinePvpBet.Amount, (a, b) => new ItemStorage().Add(b).Subtract(a), false, true);
			handler.AddStat(statsPanel, "BetAdditionalExp", u => u.OnlinePvpBet.AdditionalExp, (a, b) => b - a, false, true);
			handler.AddStat(statsPanel, "GamblingGameProbabilityIncrease", u => u.GamblingGameProbabilityIncrease, (a, b) => b - a, false, true);
		}

		handler.Show();

		// The spacer is added only when at least one stat row was created.
		if (statsPanel.Stats.Count > 0)
			Utils.Instantiate(gameObject, "SpacerPrefab");

		List<MapObjectData> upgradeActions = new List<MapObjectData>();

		if (curLevelObj.Type == "town_hall")
		{
			Dictionary<string, int> actions = new Dictionary<string, int>();
			// Upgrade mode keeps only levels whose RequiredTownhallLevel equals the next town hall
			// level. Info mode keeps every level allowed at or below the current one. In both
			// modes, the highest such level is stored per type.
			if (showUpgradeStats)
			{
				foreach (var element in Balance.MapObjectsCommonBalance.Data)
				{
					if (element.RequiredTownhallLevel == nextLevelObj.Level)
					{
						if (actions.GetOrCreate(element.Type) < element.Level)
						{
							actions[element.Type] = element.Level;
						}
					}
				}
			}
			else
			{
				foreach (var element in Balance.MapObjectsCommonBalance.Data)
				{
					if (element.RequiredTownhallLevel <= curLevelObj.Level)
					{
						if (actions.GetOrCreate(element.Type) < element.Level)
						{
							actions[element.Type] = element.Level;
						}
					}
				}
			}

			// Drops the town hall's own type so it does not list itself.
			actions.Remove(curLevelObj.Type);

			var objects = GameManager.NetworkConnection.PrivateProfile.MapManager.NetManagerIndex.FindComponents<Heroes.Common.Game.Map.TypeLevelComponent>();

			// Only types the player already owns are kept. Removing the type after its first match
			// yields one row per type, however many buildings of that type exist.
			foreach (Heroes.Common.Game.Map.TypeLevelComponent data in objects)
			{
				int level;
				if (actions.TryGetValue(data.BalanceData.Type, out level))
				{
					upgradeActions.Add(Balance.MapObjectsCommonBalance.GetData(data.BalanceData.Type, level));
					actions.Remove(data.BalanceData.Type);
				}
			}
		}

		if (upgradeActions.Count > 0)
		{
            upgradeActions.Sort((MapObjectData left, MapObjectData right) => Balance.MapObjectsCommonBalance.GetSortOrder(left, right));

			// Rows are drawn only in upgrade mode.
			if (showUpgradeStats)
			{
				Utils.SetTextId(Utils.Instantiate(gameObject, "TitlePrefab"), "Text", "stat_upgrade_unlock");

				foreach (MapObjectData upgradeAction in upgradeActions)
				{
					GameObject statUpgradeObj = Utils.Instantiate(gameObject, "TextPrefab");
					Utils.SetText(statUpgradeObj, "Text", GameUtils.GetMapObjectTextFromTextId("map_object_window/upgrade_unlock_title", upgradeAction));
				}
			}
		}

		// Runs only when the current level unlocks something. In upgrade mode only newly added
		// units are listed: current {a,b} and next {a,b,c} give {c}.
		if (curLevelObj.UnitsUnlock != null && curLevelObj.UnitsUnlock.Count > 0)
		{
			List<string> list;
			if (showUpgradeStats)
			{
				list = new List<string>(nextLevelObj.UnitsUnlock);
				list.RemoveAll(unit => curLevelObj.UnitsUnlock.Contains(unit));
			}
			else
			{
				list = new List<string>(curLevelObj.UnitsUnlock);
			}
			
			if (list.Count > 0)
			{
				// The heading is chosen from the first listed unit alone. Level 1 gets a spell or
				// unit unlock heading, higher levels an upgrade heading.
				UnitBalanceData unitBalanceData = Balance.UnitsBalance.GetData(list[0]);
				if (unitBalanceData.Level == 1)
				{
					if (unitBalanceData.UnitType == UnitType.Spell)
						Utils.SetTextId(Utils.Instantiate(gameObject, "TitlePrefab"), "Text", "stat_spell_unlock");
					else
						Utils.SetTextId(Utils.Instantiate(gameObject, "TitlePrefab"), "Text", "stat_unit_unlock");
				}
				else
					Utils.SetTextId(Utils.Instantiate(gameObject, "TitlePrefab"), "Text", "stat_upgrade_unlock");

				foreach (string unit in list)
				{
					GameObject statUpgradeObj = Utils.Instantiate(gameObject, "TextPrefab");
					UnitBalanceData data = Balance.UnitsBalance.GetData(unit);
					// Each row picks its text key from that unit's own level.
					Utils.SetText(statUpgradeObj, "Text", GameUtils.GetUnitText(data.Level == 1 ? "map_object_window/unlock_title" : "map_object_window/upgrade_unlock_title", data));
				}
			}
		}

		Utils.SetTextId(gameObject, "DescText", "map_object_desc_" + curLevelObj.Type);
	}

	/// <summary>
	/// Opens a modal UnitInfoWindow that is deleted when stopped and linked to this window. The
	/// contract callback does nothing.
	/// </summary>
	public void ShowUnitInfo(Heroes.Common.Game.Unit unit, bool showUpgradeStats)
	{
		GameManager.WindowManager.Create<UnitInfoWindow>("Windows/UnitInfoWindow", wnd =>
		{
			wnd.IsDeleteOnStop = true;
			wnd.IsModal = true;
			wnd.Run();
			wnd.Init(unit.BalanceData, showUpgradeStats, null, contract => { });
			RegisterLink(wnd);
		});
	}

	public void InitInfoPanel(Heroes.Common.Game.Map.TypeLevelComponent typeLevel)
	{
		Utils.SetText(gameObject, "Title", GameUtils.GetMapObjectTextFromTextId("map_object_window/info_title", typeLevel.BalanceData));
		GameUtils.SetMapObjectIcon(gameObject, "ObjectIcon", typeLevel.BalanceData);
		InitStats(typeLevel, false);
	}

	public void InitUpgradePanel(Heroes.Common.Game.Map.TypeLevelComponent typeLevel, Action<Heroes.Common.Game.Map.ContractBase> onUpgradeStarted)
	{
		// The request targets this building's network id. The building's UpgradeBuildingComponent
		// and the callback go to the base Init with it.
		StartUpgradeRequest operation = new StartUpgradeRequest { Id = typeLevel.NetObject.NetId };
		Heroes.Common.Game.Map.UpgradeBuildingComponent measures = typeLevel.NetObject.GetComponent<Heroes.Common.Game.Map.UpgradeBuildingComponent>();
		Init(operation, measures, onUpgradeStarted);

		// Hidden by default. Only a NeedTownhallUpgradeException shows it, naming the town hall at
		// ex.RequiredLevel and hiding the VIP text panel. Other exceptions leave it hidden.
		Utils.SetVisible(gameObject, "RequirementText", false);

		try
		{
			operation.CheckBaseConditions(GameManager.NetworkConnection, typeLevel.NetObject);
		}
		catch (Heroes.Common.Operations.NeedTownhallUpgradeException ex)
		{
			MapObjectData townhall = GameManager.NetworkConnection.PrivateProfile.MapManager.HomeTown.GetComponent<Heroes.Common.Game.Map.TypeLevelComponent>().BalanceData;
			MapObjectData townhallUpgraded = Balance.MapObjectsCommonBalance.GetData(townhall.Type, ex.RequiredLevel);
			Utils.SetText(gameObject, "RequirementText", GameUtils.GetMapObjectTextFromTextId("popup_message_building_required", townhallUpgraded));
			Utils.SetVisible(gameObject, "RequirementText", true);
			Utils.SetVisible(gameObject, "TextPanelVip", false);
		}
		catch (Exception)
		{
		}

		Transform upgradePanel = transform.FindRec("UpgradePanel");

		Utils.SetText(gameObject, "Title", GameUtils.GetMapObjectUpgradeTitleText(typeLevel.BalanceData));
		Utils.SetText(upgradePanel.gameObject, "Name", GameEngine.Localization.GetTextForce("map_object_" + typeLevel.BalanceData.Type));
		GameUtils.SetMapObjectIcon(gameObject, "ObjectIcon", typeLevel.BalanceData);

		InitStats(typeLevel, true);
	}

	private void close_Click()
	{
		Stop();
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();
	}
}

/*
 * Shows a mob's army before an attack and sends the attack. FillArmyOverview sums non-spell unit
 * counts per item across the squad's cells and writes the totals into a new ArmyReserve. It then
 * shows them in an enemy panel whose counts appear as words. Init takes the squad from the map
 * object's predefined army. Attack checks that the raid army is not empty before sending
 * TakeMapObjectRequest and closing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TakeMapObjectRequest = Heroes.Common.Operations.TakeMapObjectRequest;

internal class MobAttackWindowTextTranslaterBySize : ICountToText
{
    private int _max;
	private List<string> _texts = new List<string>();

	public MobAttackWindowTextTranslaterBySize(int max)
	{
		_max = max;
		// Reads amount_0, amount_1 and so on, stopping at the first null or empty text.
		for (int i = 0; ; i++)
		{
			string txt = GameEngine.Localization.GetText("amount_" + i);
			if (string.IsNullOrEmpty(txt))
			{
				break;
			}
			_texts.Add(txt);
		}
	}

	public string ToText(int count)
	{
		float k = (float)count / _max;
		// Example with max 10 and four texts: count 5 gives k 0.5, round(2) - 1 = 1, so amount_1.
		// Count 0 clamps from -1 to 0, and count 20 clamps from 7 to 3.
		int index = Mathf.Clamp(Mathf.RoundToInt((k * _texts.Count)) - 1, 0, _texts.Count - 1);
		return _texts[index];
	}
}

internal class MobAttackWindowTextTranslaterByCount : ICountToText
{
	public string ToText(int count)
	{
		int index;
		// A count of 1–2 maps to amount_1, 3–4 to amount_2 and 5 or more to amount_3. Zero also
		// maps to amount_1, and amount_0 is never used here.
		if (count <= 2)
		{
			index = 1;
		}
		else if (count <= 4)
		{
			index = 2;
		}
		else
		{
			index = 3;
		}

        return GameEngine.Localization.GetTextForce("amount_" + index);
	}
}

public class MobAttackWindow : Window
{
	private MapObject _mapObj;

	public static void FillArmyOverview(GameObject reservePanelObj, Heroes.Common.Game.ArmySquad squad)
	{
        Dictionary<Heroes.Common.Game.Item, int> aggregatedSquad = new Dictionary<Heroes.Common.Game.Item, int>();
        for (int i = 0; i < squad.CellsCount; i++)
        {
            var cell = squad.GetCellData(i);
            if (cell.Item == null)
                continue;
            Heroes.Common.Game.Unit unit = cell.Item as Heroes.Common.Game.Unit;
            if (unit.BalanceData.UnitType == Heroes.Common.Balance.UnitType.Spell)
                continue;

            // Cells holding the same item add up, e.g. cells of 3 and 4 give 7.
            if (!aggregatedSquad.ContainsKey(cell.Item))
                aggregatedSquad.Add(cell.Item, 0);
            aggregatedSquad[cell.Item] += cell.Count;
        }

        int j = 0;
        var army = new Heroes.Common.Game.ArmyReserve();
        // Totals fill reserve cells from index 0 in dictionary enumeration order.
        foreach (var entry in aggregatedSquad)
        {
            army.SetCellData(j++, new Heroes.Common.Game.Map.BuildQueueElem() { Item = entry.Key, Count = entry.Value });
        }

        ArmyReservePanelScrollable panel = reservePanelObj.RequireComponent<ArmyReservePanelScrollable>();
		panel.IsEnemy = true;
		panel.TextTranslater = new MobAttackWindowTextTranslaterByCount();
        panel.Init(army);

		ScrollRect scrollRect = reservePanelObj.GetComponent<ScrollRect>();
		if (scrollRect != null)
		{
			// Resets the scroll view to its bottom-left position.
			scrollRect.normalizedPosition = Vector2.zero;
		}
	}

	public void Init(MapObject mapObj)
	{
		_mapObj = mapObj;

		Heroes.Common.Game.ArmySquad squad = mapObj.GetComponent<PredefinedArmy>().ArmyNetComponent.Army.GenerateSquad();
		FillArmyOverview(transform.FindRec("ReservePanel").gameObject, squad);
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();

		Utils.ApplyClickAction(gameObject, "Attack", OnAttack);
	}

	private void OnAttack()
	{
		// The request is sent and the window stopped only when EnsureArmyNotEmpty invokes the
		// callback.
		SquadWindow.EnsureArmyNotEmpty(GameManager.NetworkConnection.PrivateProfile.GetArmyComponent<Heroes.Common.Game.Map.RaidArmyComponent>(), () =>
		{
			TakeMapObjectRequest operation = new TakeMapObjectRequest { Id = _mapObj.NetObject.NetId };
			GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(operation);
			Stop();
		});
	}
}

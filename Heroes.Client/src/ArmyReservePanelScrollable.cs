/*
 * Reserve panel that creates one cell per non-empty slot by cloning an inactive "Prefab" child
 * under the same parent. DoInit hides the template, destroys the clones from any earlier Init,
 * initialises FixedScroller and scrolls back to zero. It then runs the base DoInit, which calls
 * CreateCellGraphics for each slot. StrictMapping is not changed here, so panel ids follow its
 * current value, true by default.
 */
using System.Collections.Generic;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using UnityEngine;
using UnityEngine.UI;

public class ArmyReservePanelScrollable : ArmyPanel
{
	private Transform _cellsParent;
	private GameObject _cellPrefab;
	private List<GameObject> _created = new List<GameObject>();

	protected override void DoInit()
	{
		// получаем ячейку
		_cellPrefab = this.transform.FindRec("Prefab").gameObject;
        _cellsParent = _cellPrefab.transform.parent;
        // The template stays inactive so it is never shown itself. Clones are activated at
        // creation.
        _cellPrefab.SetActive(false);

		// _created tracks the clones so that a repeated Init removes their objects, while Init
		// clears the cell maps.
		foreach (GameObject obj in _created)
		{
			Utils.Destroy(obj);
		}
		_created.Clear();


        FixedScroller scroller = gameObject.RequireComponent<FixedScroller>();
		scroller.Init();


        MyScrollRect rect = GetComponentInChildren<MyScrollRect>();
        rect.normalizedPosition = Vector2.zero;


		base.DoInit();
	}

	protected override GameObject CreateCellGraphics(int cell, BuildQueueElem cellData)
	{
		// Empty slots get no object. Their remapping entry still exists, but FindArmyCell returns
		// null for them.
		if (cellData.Count == 0)
		{
			return null;
		}

		GameObject obj = GameObject.Instantiate(_cellPrefab);

        obj.SetActive(true);
		obj.transform.SetParent(_cellsParent, false);
		obj.transform.localPosition = Vector3.zero;

		_created.Add(obj);

		return obj;
	}

	#region MonoBehaviour methods

	void Awake()
	{
	}

	void Update()
	{
	}

	#endregion
}

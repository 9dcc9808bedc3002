/*
 * Drives the highlight animations of battle cells in a BattleWindow. ActivateCurrentCell resets
 * every cell in all of the window's army panels, plays the activation animation on the active
 * cell, then lets each cell decide whether it shows the can-be-attacked highlight. ResetCellAnims
 * performs only the reset step.
 */
using UnityEngine;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Balance;

internal class BattleAnimController
{
	private BattleWindow _battleWindow;

	public BattleAnimController(BattleWindow wnd)
	{
		_battleWindow = wnd;
	}

	public BattleController BattleController
	{
		get { return _battleWindow.BattleLogic.BattleController; }
	}

	public void ActivateCurrentCell()
	{
		// Resetting first clears the previous turn's highlights before new ones are set.
		ResetCellAnims();

		if (_battleWindow.ActiveBattleCellState != null)
		{
			BattleCellState state = _battleWindow.ActiveBattleCellState.GetComponent<BattleCellState>();
			state.Activate();
		}

		// Every element of ArmyPanels is cast to ArmySquadPanel, and each cell is expected to
		// carry a BattleCellState.
		foreach (ArmySquadPanel panel in _battleWindow.ArmyPanels)
		{
			foreach (ArmyCell armyCell in panel.Cells)
			{
				armyCell.GetComponent<BattleCellState>().TrySetInCanBeAttacked();
			}
		}
	}

	public void ResetCellAnims()
	{
		foreach (ArmySquadPanel panel in _battleWindow.ArmyPanels)
		{
			foreach (ArmyCell armyCell in panel.Cells)
			{
				armyCell.GetComponent<BattleCellState>().Reset();
			}
		}
	}
}

/*
 * Battle UI state of one cell. It binds to the BattleCell that PlayerLogic returns for a stored
 * id, subscribes to its cooldown, buff, HP, energy and invisibility events, and shows them through
 * child objects and animations. Init must run before Update or the BattleCell property, because
 * both dereference _playerLogic. Update rebinds whenever GetCell returns a different object.
 * BattleAnimController drives the highlight methods, and UpdateAddUnitsIcons shows the add-units
 * icon and its ghost.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;


public class BattleCellState : MonoBehaviour
{
	private BattleWindow _btlWnd;
	private PlayerLogic _playerLogic;
	/// <summary>
	/// The cell last bound. Update compares it with the current lookup to detect a swap.
	/// </summary>
	private BattleCell _batteCellInited;
	private int BattleCellId;
	/// <summary>
	/// While set, Reset leaves the DeathItem visible.
	/// </summary>
	private bool _resurrectionInProgress;

	private GameObject _addUnitsIconGhostObj;
	private GameObject _addUnitsIconObj;
	/// <summary>
	/// The last applied visibility and locked style are cached, so animations and styles run only
	/// on change.
	/// </summary>
	private bool _addUnitsIconVisible;
	private bool _addUnitsIconLocked;

	private List<GameObject> _effectsIcons = new List<GameObject>();
	private int _lastShowedCooldown;

	public bool InCanBeAttackedState { get; set; }

	public void Init(BattleWindow wnd, PlayerLogic playerLogic, int cellId)
	{
		_btlWnd = wnd;
		_playerLogic = playerLogic;
		BattleCellId = cellId;

		// Gathers "Effect1", "Effect2"… in order until a name is missing. The count found caps how
		// many buffs can be shown.
		int effect = 1;
		while (true)
		{
			Transform t = this.transform.FindRec("Effect" + effect);
			if (t == null)
			{
				break;
			}

			_effectsIcons.Add(t.gameObject);

			effect++;
		}

		_addUnitsIconObj = this.transform.ForceFindRec("AddUnitsIcon").gameObject;
		_addUnitsIconGhostObj = this.transform.ForceFindRec("AddUnitsIconGhost").gameObject;
		_addUnitsIconVisible = false;

		// The icon is made active, but the hide animation jumps to its end, so the icon starts
		// hidden without visibly animating.
		Utils.SetVisible(_addUnitsIconObj, true);
		Utils.PlayAnimation(gameObject, "HideAddUnitsIcon");
		Utils.SetAnimationTimeToEnd(gameObject, "HideAddUnitsIcon");

		Reset();

		ReinitCell();
	}

	/// <summary>
	/// Each handler is called once right after subscribing, so the UI matches the cell's current
	/// state at once.
	/// </summary>
	void ReinitCell()
	{
		_batteCellInited = BattleCell;

		BattleCell.OnCooldownChanged += cell_OnCooldownChanged;
		cell_OnCooldownChanged();

		BattleCell.OnBuffsChanged += UpdateBuffs;
		UpdateBuffs();

		BattleCell.OnHpChanged += UpdateHp;
		UpdateHp();

		BattleCell.OnEnergyChanged += UpdateEnergy;
		UpdateEnergy();

		BattleCell.OnInvisibilityChanged += UpdateInvisible;
		UpdateInvisible();
	}

	void UpdateEnergy()
	{
		// Energy is hidden with no unit, a dead unit, or zero capacity; the zero check also keeps
		// the division below from dividing by zero. Example: energy 3 of capacity 4 gives progress
		// 0.75.
		if ((BattleCell.Unit == null) || (BattleCell.Hp == 0) || (BattleCell.Unit.BalanceData.EnergyCapacity == 0))
		{
			Utils.SetVisible(gameObject, "Energy", false);
			return;
		}

		Utils.SetVisible(gameObject, "Energy", true);

		float progress = (float)BattleCell.Energy / BattleCell.Unit.BalanceData.EnergyCapacity;
		Utils.SetProgress(gameObject, "Energy", progress);
	}

	void cell_OnCooldownChanged()
	{
		_lastShowedCooldown = BattleCell.Cooldown;
		// The counter shows only while cooldown is above zero. The show animation replays on every
		// change to a positive value.
		Utils.SetVisible(gameObject, "CooldownParent", BattleCell.Cooldown > 0);
		if (BattleCell.Cooldown > 0)
		{
			Utils.SetText(gameObject, "CooldownText", BattleCell.Cooldown.ToString());

			Utils.PlayAnimation(gameObject, "ShowCooldown");
		}
	}

	public bool Enabled { get; set; }

	public BattleCell BattleCell
	{
		// Looked up anew on every access, not cached.
		get { return _playerLogic.GetCell(BattleCellId); }
	}

	public void TrySetInCanBeAttacked()
	{
		// Cleared first, so the cell ends disabled unless a check below passes.
		Enabled = false;
		// Highlights appear only on the local player's turn and never while armies are being
		// chosen.
		if (_btlWnd.ActiveBattleCell == null || _btlWnd.ActiveBattleCell.PlayerLogic != _btlWnd.BattleLogic.MyPlayerLogic)
		{
			return;
		}

		if (_btlWnd.BattleLogic.BattleController.NeedChooseArmy)
		{
			return;
		}

		IBattleCell srcCell = _btlWnd.ActiveBattleCell;

		UnitSkill uSkill = null;
		// For Spell units the first skill is passed to CanCastSpell; any other unit passes null.
		if (srcCell.Unit.BalanceData.UnitType == UnitType.Spell)
		{
			if (srcCell.Unit.BalanceData.Skills.Length > 0)
			{
				uSkill = srcCell.Unit.BalanceData.Skills[0];
			}
		}

		Action action =
			delegate()
			{
				InCanBeAttackedState = true;

				Utils.PlayAnimation(gameObject, "CanBeAttacked");
				Enabled = true;

				// reset animation if someone uses resurrect on unit
				if (BattleCell.Unit != null &&
					BattleCell.Hp == 0)
				{
					foreach (UnitSkill skill in srcCell.Unit.BalanceData.Skills)
					{
						if (skill.HasSpecialModifier(SpecialModifer.Resurrection))
						{
							PrepareToResurrect();

							_resurrectionInProgress = false;
							break;
						}
					}
				}
			};

		// Checks a spell cast, then an applicable skill, then a plain attack. Any one is enough.
		if (_btlWnd.BattleLogic.BattleController.Grid.CanCastSpell(srcCell, BattleCell, uSkill))
		{
			action();
		}
		else if (_btlWnd.GetAppliableSkill(BattleCell) != null)
		{
			action();
		}
		else if (_btlWnd.BattleLogic.BattleController.Grid.CanAttack(srcCell, BattleCell))
		{
			action();
		}
	}

	/// <summary>
	/// Static form of the same test, given only two cells. Instead of asking the window, it tries
	/// every skill of the source with CanUseUnitSkill. srcCell.Unit must not be null.
	/// </summary>
	public static bool CanPerformAction(BattleCell srcCell, BattleCell destCell)
	{
		BattleController battleContr = srcCell.PlayerLogic.BattleController;

		UnitSkill uSkill = null;
		if (srcCell.Unit.BalanceData.UnitType == UnitType.Spell)
		{
			if (srcCell.Unit.BalanceData.Skills.Length > 0)
			{
				uSkill = srcCell.Unit.BalanceData.Skills[0];
			}
		}

		if (battleContr.Grid.CanCastSpell(srcCell, destCell, uSkill))
		{
			return true;
		}
		foreach (UnitSkill skill in srcCell.Unit.BalanceData.Skills)
		{
			if (battleContr.Grid.CanUseUnitSkill(srcCell, destCell, skill))
			{
				return true;
			}
		}

		if (battleContr.Grid.CanAttack(srcCell, destCell))
		{
			return true;
		}

		return false;
	}

	public void PrepareToResurrect()
	{
		_resurrectionInProgress = true;

		// death unit graphics
		GameObject go = Utils.SetVisible(gameObject, "DeathItem", true);
		GameUtils.SetUnitIcon(go, BattleCell.Unit, GameUtils.UnitIconType.Small);
	}

	public void CompleteResurrect()
	{
		Utils.SetVisible(gameObject, "DeathItem", false);
		_resurrectionInProgress = false;
	}

	public void Activate()
	{
		Utils.PlayAnimation(gameObject, "Activate");
	}

	/// <summary>
	/// Hides the death graphic only when no resurrection is pending.
	/// </summary>
	public void Reset()
	{
		InCanBeAttackedState = false;

		Utils.PlayAnimation(gameObject, "Reset");
		Enabled = false;

		if (!_resurrectionInProgress)
		{
			CompleteResurrect();
		}
	}

	/// <summary>
	/// Polls every frame so a cell object replaced inside PlayerLogic is picked up.
	/// </summary>
	public void Update()
	{
		if (_batteCellInited != BattleCell)
		{
			ReinitCell();
		}
	}

	void UpdateBuffs()
	{
		List<Buff> buffs = new List<Buff>(BattleCell.Buffs);
		// Fills icons newest first: icon i shows buffs[Count-1-i]. Example: 3 icons and 2 buffs
		// put buff 1 on icon 0, buff 0 on icon 1, and hide icon 2. Buffs beyond the icon count are
		// not shown.
		for (int i = 0; i < _effectsIcons.Count; i++)
		{
			if (i >= buffs.Count)
			{
				_effectsIcons[i].SetActive(false);
			}
			else
			{
				_effectsIcons[i].SetActive(true);

				GameObject effect = _effectsIcons[i];
				Buff buff = buffs[buffs.Count - 1 - i];

				// sprite options
				if (Utils.SetSprite(effect, "effect_" + buff.Caster.Unit.BalanceData.Type))
				{
					// SpriteType is better than SpecialModifier
				}
				else if (Utils.SetSprite(effect, "effect_" + buff.Skill.Name))
				{
					// SkillName is better than SpecialModifier
				}
				else if (buff.Skill == _btlWnd.BattleLogic.BattleController.HoldTurnSkill)
				{
					Utils.SetSprite(effect, "effect_" + "holdturn");
				}
				else
				{
					foreach (var skillEffect in buff.Skill.Effects)
					{
						Utils.SetSprite(effect, "effect_" + skillEffect.SpecialModifer);
					}
				}
			}
		}
	}

	void UpdateInvisible()
	{
		UpdateInvisible(false);
	}

	public void UpdateInvisible(bool instant)
	{
		string animation = "Visible";

		// Invisible cells use an ally or enemy animation depending on whether they belong to the
		// local player.
		if (BattleCell.Invisible)
		{
			if (BattleCell.PlayerLogic == _btlWnd.BattleLogic.MyPlayerLogic)
			{
				animation = "InvisibleAlly";
			}
			else
			{
				animation = "InvisibleEnemy";
			}
		}
			
		Utils.PlayAnimation(gameObject, animation);
		if (instant)
		{
			Utils.PlayAnimation(gameObject, animation);
		}
	}

	void UpdateHp()
	{
		float progress = 0;
		if (BattleCell.Unit != null)
		{
			// HP ratio against the balance maximum. Example: 30 of 120 gives 0.25. The bar is
			// hidden at zero.
			progress = (float)BattleCell.Hp / BattleCell.Unit.BalanceData.Hp;
		}
		Utils.SetProgress(gameObject, "Health", progress);
		Utils.SetVisible(gameObject, "Health", progress != 0);

		// On death the energy bar is refreshed, which hides it.
		if (BattleCell.Hp == 0)
		{
			UpdateEnergy();
		}
	}

	public void UpdateAddUnitsIcons()
	{
		// Unity's null check: skips cells whose Init has not run.
		if (!_btlWnd)
		{
			return;
		}

		bool canAdd = false;

		// During army choice only dead cells accept units. For the local player's cells, some
		// available unit must also match the cell's slot type and fit the free army size. Example:
		// max 10, current 7 leaves 3 free, so a size-2 unit qualifies but a size-4 one does not.
		if (_btlWnd.BattleLogic.BattleController.NeedChooseArmy)
		{
			if (BattleCell.Hp == 0)			// бывают ситуации, когда хп не ноль, а юнит мертвый
			{
				canAdd = true;

				if (BattleCell.PlayerLogic == _btlWnd.BattleLogic.MyPlayerLogic)
				{
					bool canAddByUnitSize = false;

					foreach (Unit unit in _btlWnd.BattleLogic.MyPlayerLogic.Player.AvailableUnits)
					{
						if (unit.BalanceData.SlotType != BattleCell.SlotBalance.Type)
						{
							continue;
						}

						int free = _btlWnd.BattleLogic.MyPlayerLogic.GetMaxArmySize() - _btlWnd.BattleLogic.MyPlayerLogic.GetCurArmySize();
						if (free >= unit.BalanceData.Size)
						{
							canAddByUnitSize = true;
							break;
						}
					}

					if (!canAddByUnitSize)
					{
						canAdd = false;
					}
				}
			}
		}
		else if (!InCanBeAttackedState && BattleCell.PlayerLogic == _btlWnd.BattleLogic.MyPlayerLogic)
		{
			canAdd = _btlWnd.CanAddUnits(BattleCell);
		}
		
		// The icon shows only on cells of the active player. The ghost shows only during army
		// choice.
		bool addUnitIconVisible = canAdd && BattleCell.PlayerLogic == _btlWnd.BattleLogic.BattleController.ActivePlayer;
		if (_addUnitsIconVisible != addUnitIconVisible)
		{
			_addUnitsIconVisible = addUnitIconVisible;
			Utils.PlayAnimation(gameObject, addUnitIconVisible ? "ShowAddUnitsIcon" : "HideAddUnitsIcon");
		}
		
		Utils.SetVisible(_addUnitsIconGhostObj, canAdd && _btlWnd.BattleLogic.BattleController.NeedChooseArmy);

		// Cells of any player other than the local one get the locked style.
		bool lockedStyle = BattleCell.PlayerLogic != _btlWnd.BattleLogic.MyPlayerLogic;
		if (_addUnitsIconLocked != lockedStyle)
		{
			_addUnitsIconLocked = lockedStyle;
			GameUtils.SetLockedStyle(_addUnitsIconGhostObj, lockedStyle);
			GameUtils.SetLockedStyle(_addUnitsIconObj, lockedStyle);
		}
	}

	/// <summary>
	/// Hides the icon with no visible animation and resets the cache, so the next show replays the
	/// animation.
	/// </summary>
	public void HideAddUntisIconInstant()
	{
		_addUnitsIconVisible = false;
		Utils.PlayAnimation(gameObject, "HideAddUnitsIcon");
		Utils.SetAnimationTimeToEnd(gameObject, "HideAddUnitsIcon");
	}
}

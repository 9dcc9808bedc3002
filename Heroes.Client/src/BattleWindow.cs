/*
 * Runs the on-screen side of a two-player battle. Init binds one squad panel to the local player
 * and one to the enemy, and turns cell clicks into battle commands: unit placement, donated units,
 * attacks, spells, skills, hold turn and withdraw. A per-frame state machine in OnUpdate decides
 * when queued battle events and logic are processed. The controller calls back through
 * IBattleCallback to switch between animating and waiting and to hand over damage groups, which
 * are played as coroutines. Init reads the timer object found in OnInitialize, so OnInitialize
 * must have run first. Init also starts the intro coroutine, which is what first enters
 * WaitingForMove.
 */
using Heroes.Client;
using Heroes.Client.NetworkClient;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Operations;
using MathLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BattleType = Heroes.Common.Game.Battle.BattleType;
using BattleTypeId = Heroes.Common.Game.BattleType;

public class BattleWindow : Window, IBattleCallback
{
	/// <summary>
	/// Window phase that gates OnUpdate. Idle is only the default before PlayIntroAnim sets Intro.
	/// Idle is not a switch case, so it falls through to logic processing like AnimatingMove does.
	/// </summary>
	private enum BattleState
	{
		Idle,
		Intro,
		WaitingForMove,
		AnimatingMove,
		Finished
	}

	/// <summary>
	/// Supplied by Init's caller. Every exit path (closing, disposing the battle logic, applying
	/// results, restarting a replay) goes through RequestStop, so it runs only when this function
	/// invokes the callback it is given.
	/// </summary>
	private Action<Action> _requestStopFn;

	/// <summary>
	/// Player-to-panel map read by FindArmyPanel, filled in Init with exactly the local and enemy
	/// players. Its indexer throws for any other player.
	/// </summary>
	private Dictionary<PlayerLogic, ArmySquadPanel> _armyPanels = new Dictionary<PlayerLogic, ArmySquadPanel>();

	private Dictionary<ArmyPanel, PlayerLogic> _players = new Dictionary<ArmyPanel, PlayerLogic>();

	private Transform _effects;

	/// <summary>
	/// Every object named "Mana" collected in OnInitialize. OnUpdate writes the local player's
	/// spell points into each one's Count text every frame.
	/// </summary>
	private List<GameObject> _manaObjects = new List<GameObject>();

	private GameObject _timer;

	private GameObject _withdrawButton;

	private SelectSpellPanel _selectSpellPanel;

	private ArmySquadPanel _enemySquad;

	private ArmySquadPanel _mySquad;

	private PlayerLogic _attacker;

	private PlayerLogic _defender;

	private GameObject _attackerInfoPanel;

	private GameObject _defenderInfoPanel;

	/// <summary>
	/// The selected own cell. SelectCell replaces it with the controller's ActiveCell whenever the
	/// controller has one, so a unit locked in mid-action stays selected.
	/// </summary>
	private BattleCellState _activeCellState;

	private BattleAnimController _animController;

	private BattleLogic _battleLogic;

	private ServerBattleCallback _serverBattleCallback;

	/// <summary>
	/// Not one of the enum cases while in Intro: OnUpdate returns before ProcessLogic, so no battle
	/// logic advances until the intro coroutine finishes.
	/// </summary>
	private BattleState _battleState;

	/// <summary>
	/// Set when the intro ends during army setup. OnUpdate clears it and plays the battle-start
	/// texts once, on the first frame NeedChooseArmy is false.
	/// </summary>
	private bool _needShowFinishArmySetupAnim;

	/// <summary>
	/// Reference time for the turn timer. It is reset in BeginOfTurn, on every AnimatingMove frame,
	/// and on every frame a tutorial or the enemy-disconnected window is showing, so none of that
	/// time counts against the turn.
	/// </summary>
	private float _turnStartTime;

	/// <summary>
	/// Seconds left before queued events may be processed at the start of a turn. BeginOfTurn sets
	/// it randomly, and OnUpdate counts it down only while the controller is not processing.
	/// </summary>
	private float _aiTurnDelay;

	/// <summary>
	/// Index into the selected unit's Skills array picked through the UseUnitAbility button, or -1
	/// when none is picked. Every SelectCell call resets it to -1.
	/// </summary>
	private int _activeUnitAbility = -1;

	public GameObject AttackPanelPrefab;

	private EnemyDisconnectedWindow _enemyDisconnectedWindow;

	private bool _tutorialTimerShowed;

	/// <summary>
	/// Suggested tutorial move. ShowBattleTutorial highlights its source cell; when that cell is
	/// then selected, SelectCell highlights its target and clears this field, so each suggestion
	/// leads through exactly two steps.
	/// </summary>
	private BattleCmdPrimaryAction _tutorialBattleCmd;

	private string _tutorialBattleCmdTextIdPostfix;

	private bool _tutorialShouldShowFinalHeal;

	/// <summary>
	/// Own damaged cell chosen for the magic tutorial. AnimateDamage sets
	/// _tutorialShouldShowFinalHeal when a heal lands on it, and OnUpdate clears it after the final
	/// step.
	/// </summary>
	private BattleCell _tutorialCellToHeal;

	private bool _autoMoveActive;

	/// <summary>
	/// True from sending BattleCmdMakeAutoMove until its reply callback runs. It stops OnUpdate
	/// from sending a new auto-move request every frame while one is pending.
	/// </summary>
	private bool _autoMoveInProcess;

	/// <summary>
	/// Number of AnimateDamage coroutines still running. OpenAttackPanel increments it before
	/// starting each one and does not finish until every one has decremented it back to zero.
	/// </summary>
	private int _animsActive;

	public BattleLogic BattleLogic
	{
		get
		{
			return _battleLogic;
		}
	}

	public Dictionary<PlayerLogic, ArmySquadPanel>.ValueCollection ArmyPanels
	{
		get
		{
			return _armyPanels.Values;
		}
	}

	public ArmySquadPanel MyArmyPanel
	{
		get
		{
			return _mySquad;
		}
	}

	public ServerBattleCallback ServerBattleCallback
	{
		get
		{
			return _serverBattleCallback;
		}
	}

	public BattleCellState ActiveBattleCellState
	{
		get
		{
			return _activeCellState;
		}
	}

	/// <summary>
	/// A selected spell takes precedence over the selected unit, so skill lookups and targeting
	/// checks that read this property use the spell's cell while a spell is chosen.
	/// </summary>
	public IBattleCell ActiveBattleCell
	{
		get
		{
			if (_selectSpellPanel.SelectedSpell != null)
			{
				return _battleLogic.MyPlayerLogic.GetSpellCell(_selectSpellPanel.SelectedSpell);
			}
			if (_activeCellState != null)
			{
				return _activeCellState.BattleCell;
			}
			return null;
		}
	}

	public bool IsReadyToMove
	{
		get
		{
			// True only in WaitingForMove on the local player's turn. During intro, animation or
			// after the finish, withdraw and adding units are refused and the timer shows the
			// hourglass.
			return _battleState == BattleState.WaitingForMove && _battleLogic.BattleController.ActivePlayer == _battleLogic.MyPlayerLogic;
		}
	}

	/// <summary>
	/// Returns the first skill, in the active unit's Skills array order, that the grid allows
	/// against destCell. It returns null when it is not the local player's turn or when no skill
	/// fits. Attack sends the array index of the result as AbilityId.
	/// </summary>
	public Heroes.Common.Balance.UnitSkill GetAppliableSkill(BattleCell destCell)
	{
		if (_battleLogic.BattleController.ActivePlayer == _battleLogic.MyPlayerLogic)
		{
			UnitSkill[] skills = ActiveBattleCell.Unit.BalanceData.Skills;
			foreach (UnitSkill unitSkill in skills)
			{
				if (this.BattleLogic.BattleController.Grid.CanUseUnitSkill(ActiveBattleCell, destCell, unitSkill))
				{
					return unitSkill;
				}
			}
		}
		return null;
	}

	public ArmySquadPanel FindArmyPanel(PlayerLogic playerLogic)
	{
		return _armyPanels[playerLogic];
	}

	public ArmyCell FindArmyCell(BattleCell cell)
	{
		return FindArmyPanel(cell.PlayerLogic).FindArmyCell(cell.CellId);
	}

	/// <summary>
	/// Returns the first player in the controller's Players order that differs from the given one.
	/// If there is none, it returns the given player itself.
	/// </summary>
	public PlayerLogic FindEnemyFor(PlayerLogic player)
	{
		PlayerLogic displayedPlayer = player;
		foreach (PlayerLogic otherPlayer in _battleLogic.BattleController.Players)
		{
			if (otherPlayer != player)
			{
				displayedPlayer = otherPlayer;
				break;
			}
		}
		return displayedPlayer;
	}

	/// <summary>
	/// ValidateUseDonatedUnit reports an invalid pairing by throwing, so a support unit whose
	/// validation returns normally makes the cell eligible. The loop stops at the first such unit;
	/// an empty support set yields false.
	/// </summary>
	public bool CanAddUnits(BattleCell cell)
	{
		if (!IsReadyToMove || cell.PlayerLogic != _battleLogic.MyPlayerLogic || _battleLogic.MyPlayerLogic.Player.AvailableSupportUnits == null)
		{
			return false;
		}
		bool result = false;
		foreach (KeyValuePair<Unit, int> availableSupportUnit in _battleLogic.MyPlayerLogic.Player.AvailableSupportUnits)
		{
			try
			{
				cell.PlayerLogic.BattleController.Grid.ValidateUseDonatedUnit(cell, availableSupportUnit.Key);
				result = true;
				break;
			}
			catch
			{
			}
		}
		return result;
	}

	/// <summary>
	/// Builds the whole window state from the current network battle logic and must be called once
	/// per window. Panels, cell states and click handlers are set up first, the info panels next,
	/// and then the controls. It ends by refreshing the view and starting the intro coroutine,
	/// which switches to WaitingForMove when done.
	/// </summary>
	public void Init(Action<Action> requestStop)
	{
		Debug.Log("battlewindow init1");
		_requestStopFn = requestStop;
		_battleLogic = GameManager.NetworkConnection.BattleLogic;
		_serverBattleCallback = new ServerBattleCallback(_battleLogic.BattleController);
		PlayerLogic my = _battleLogic.MyPlayerLogic;
		// The enemy starts as the local player, so with a single player every enemy lookup below
		// falls back to the local player's own panel.
		PlayerLogic enemy = my;
		foreach (PlayerLogic player in _battleLogic.BattleController.Players)
		{
			if (player != my)
			{
				enemy = player;
				break;
			}
		}
		enemy.PlayerNetworkStateEvent += Enemy_PlayerNetworkStateEvent;
		// Replays ignore network state. A live battle opened while the enemy is already
		// disconnected shows the window at once, instead of waiting for a state event.
		if (!_battleLogic.IsReplayMode && enemy.PlayerNetworkState != null && enemy.PlayerNetworkState.PlayerState == BattleCmdNetworkState.State.Disconnected)
		{
			ShowEnemyDisconnectedWindow();
		}
		_mySquad = base.transform.FindRec("MySquad").gameObject.AddComponent<ArmySquadPanel>();
		_mySquad.Init(new PlayerLogicArmyContainerBridge(my));
		_enemySquad = base.transform.FindRec("EnemySquad").gameObject.AddComponent<ArmySquadPanel>();
		_enemySquad.IsEnemy = true;
		_enemySquad.Init(new PlayerLogicArmyContainerBridge(enemy));
		_armyPanels.Add(my, _mySquad);
		_armyPanels.Add(enemy, _enemySquad);
		_players.Add(_mySquad, my);
		_players.Add(_enemySquad, enemy);
		_battleLogic.BattleController.SetCallback(this);
		_animController = new BattleAnimController(this);
		// In a raid, walls are hidden on the panel of the opponent of the user named in
		// EnemyRaidResponse, so only that user's walls remain. PvE hides only the local walls, and
		// every other battle type hides both sides' walls.
		if (_battleLogic.BattleController.BattleType is BattleType.RaidBattle)
		{
			BattleType.RaidBattle raidBattle = (BattleType.RaidBattle)_battleLogic.BattleController.BattleType;
			long userId = raidBattle.EnemyRaidResponse.UserId;
			HideWalls(FindArmyPanel(FindEnemyFor(_battleLogic.BattleController.FindPlayer(userId))));
		}
		else if (_battleLogic.BattleController.BattleType is BattleType.PveBattle)
		{
			HideWalls(_mySquad);
		}
		else
		{
			HideWalls(_mySquad);
			HideWalls(_enemySquad);
		}
		// Every cell gets a BattleCellState bound to its player and cell id. Replays skip the
		// click handler, so in replay mode the cells only display the battle.
		foreach (KeyValuePair<PlayerLogic, ArmySquadPanel> armyPanel in _armyPanels)
		{
			using (IEnumerator<ArmyCell> cellEnumerator = armyPanel.Value.Cells.GetEnumerator())
			{
				while (cellEnumerator.MoveNext())
				{
					ArmyCell cell = cellEnumerator.Current;
					BattleCellState battleCellState = cell.gameObject.AddComponent<BattleCellState>();
					battleCellState.Init(this, armyPanel.Key, cell.CellId);
					if (_battleLogic.IsReplayMode)
					{
						continue;
					}
					// Clicks are ignored while the controller is processing or on the enemy's
					// turn. After that, the first matching case wins: army setup placement, adding
					// a donated unit, attacking a highlighted target, toggling own unit selection,
					// and finally dropping a selected spell.
					cell.gameObject.ApplyClickAction(delegate
					{
						if (_battleLogic.BattleController.IsInProcessing)
						{
							return;
						}
						if (_battleLogic.BattleController.ActivePlayer != _battleLogic.MyPlayerLogic)
						{
							return;
						}
						if (_battleLogic.BattleController.NeedChooseArmy)
						{
							// During army setup only an empty (Hp 0) own cell reacts. A click on
							// anything else in this phase does nothing.
							if (battleCellState.BattleCell.Hp == 0 && battleCellState.BattleCell.PlayerLogic == _battleLogic.MyPlayerLogic)
							{
								HideAndDeselectSpells();
								SelectCell(null);
								List<Unit> sortedUnits = new List<Unit>();
								foreach (Unit availableUnit in _battleLogic.MyPlayerLogic.Player.AvailableUnits)
								{
									try
									{
										// ValidateSetUnitInCell throws for a unit that cannot go
										// in this cell. The catch skips that unit, so the popup
										// lists only placeable units, sorted by
										// GameUtils.SortOrder.
										_battleLogic.BattleController.Grid.ValidateSetUnitInCell(battleCellState.BattleCell, availableUnit);
										sortedUnits.Add(availableUnit);
									}
									catch
									{
									}
								}
								if (sortedUnits.Count > 0)
								{
									sortedUnits.Sort((Unit left, Unit right) => GameUtils.SortOrder(left.BalanceData, right.BalanceData));
									// Small slots open the unit popup and every other slot type
									// opens the weapon popup. No popup appears when no unit
									// validates.
									PopupWindow.Show(battleCellState.transform, battleCellState.BattleCell.SlotBalance.Type == ArmySlotType.Small ? "PopupWindows/ChooseUnitPopupWindow" : "PopupWindows/ChooseWeaponPopupWindow", "BC", "T", delegate(PopupWindow wnd)
									{
										RegisterChild(wnd);
										PrivateProfile profile = GameManager.NetworkConnection.PrivateProfile;
										// The reserve holds each listed unit with a count of
										// int.MaxValue only to feed each button's ArmyCell
										// display. cellId counts buttons, so button k shows the
										// k-th sorted unit.
										ArmyReserve army = new ArmyReserve();
										int cellId = 0;
										using (List<Unit>.Enumerator unitEnumerator = sortedUnits.GetEnumerator())
										{
											while (unitEnumerator.MoveNext())
											{
												Unit unit = unitEnumerator.Current;
												GameObject go = wnd.AddButton(unit.ToString(), delegate
												{
													wnd.Stop();
													BattleCmdSetUnit battleCmdSetUnit = new BattleCmdSetUnit();
													battleCmdSetUnit.DestCell = battleCellState.BattleCell.CellId;
													battleCmdSetUnit.Unit = unit;
													_battleLogic.ExecuteCmd(battleCmdSetUnit);
												});
												army.AddUnitToArmy(unit, int.MaxValue);
												ArmyCell slot = go.RequireComponent<ArmyCell>();
												slot.Init(null, army, cellId);
												cellId++;
												go.SetVisible("DonatePanel", false);
											}
										}
									});
								}
							}
						}
						else if (!battleCellState.InCanBeAttackedState && battleCellState.BattleCell.Hp == 0 && CanAddUnits(battleCellState.BattleCell))
						{
							// Reached only for an empty cell that is not a target and that
							// CanAddUnits accepts. The list is rebuilt here with the same
							// validation to collect every eligible support unit rather than just
							// the first.
							HideAndDeselectSpells();
							SelectCell(null);
							List<Unit> sortedUnits = new List<Unit>();
							foreach (KeyValuePair<Unit, int> availableSupportUnit in _battleLogic.MyPlayerLogic.Player.AvailableSupportUnits)
							{
								try
								{
									_battleLogic.BattleController.Grid.ValidateUseDonatedUnit(battleCellState.BattleCell, availableSupportUnit.Key);
									sortedUnits.Add(availableSupportUnit.Key);
								}
								catch
								{
								}
							}
							if (sortedUnits.Count > 0)
							{
								sortedUnits.Sort((Unit left, Unit right) => GameUtils.SortOrder(left.BalanceData, right.BalanceData));
								PopupWindow.Show(battleCellState.transform, "PopupWindows/ChooseUnitPopupWindow", "BC", "T", delegate(PopupWindow wnd)
								{
									RegisterChild(wnd);
									ArmyReserve armyReserve = new ArmyReserve();
									int cellId = 0;
									using (List<Unit>.Enumerator unitEnumerator = sortedUnits.GetEnumerator())
									{
										while (unitEnumerator.MoveNext())
										{
											Unit unit = unitEnumerator.Current;
											GameObject button = wnd.AddButton(unit.ToString(), delegate
											{
												wnd.Stop();
												BattleCmdUseDonatedUnit battleCmdUseDonatedUnit = new BattleCmdUseDonatedUnit();
												battleCmdUseDonatedUnit.DestCell = battleCellState.BattleCell.CellId;
												battleCmdUseDonatedUnit.Unit = unit;
												// One copy of the unit is removed from the local
												// donated army before the command is executed, so
												// the profile's count drops as soon as the choice is
												// made.
												GameManager.NetworkConnection.PrivateProfile.DonatedArmy.RemoveUnitFromArmy(battleCmdUseDonatedUnit.Unit, 1);
												_battleLogic.ExecuteCmd(battleCmdUseDonatedUnit);
											});
											armyReserve.AddUnitToArmy(unit, int.MaxValue);
											ArmyCell slot = button.RequireComponent<ArmyCell>();
											slot.Init(null, armyReserve, cellId);
											cellId++;
											button.SetVisible("DonatePanel", false);
										}
									}
								});
								// The donate hint is shown once, when a donate popup opens and the
								// quest tutorial still wants it. It is then marked as shown.
								if (GameManager.TutorialManager.ShouldShowQuestTutorial("tutorial_donate_popup"))
								{
									GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification, GameEngine.Localization.GetTextForce("tutorial_donate_popup"), 10f);
									GameManager.TutorialManager.SetQuestTutorialShowed("tutorial_donate_popup");
								}
							}
						}
						else if (battleCellState.InCanBeAttackedState)
						{
							// A highlighted target goes to Attack. Attack itself decides between
							// spell, skill and primary action.
							Attack(battleCellState);
						}
						else if (_selectSpellPanel.SelectedSpell == null)
						{
							// Clicking the selected cell again clears the selection.
							if (_activeCellState == battleCellState)
							{
								HideAndDeselectSpells();
								SelectCell(null);
							}
							else if (battleCellState.BattleCell.Hp > 0 && battleCellState.BattleCell.PlayerLogic == _battleLogic.MyPlayerLogic)
							{
								// A living own unit can be selected only with zero cooldown. A
								// unit in a Big slot also needs CanControlWeapons and must not
								// have been used this turn, and each refusal shows its own
								// message.
								if (battleCellState.BattleCell.Cooldown == 0)
								{
									if (battleCellState.BattleCell.Unit.BalanceData.SlotType == ArmySlotType.Big && !battleCellState.BattleCell.PlayerLogic.CanControlWeapons)
									{
										GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_cant_control_weapons"), 2f);
									}
									else if (battleCellState.BattleCell.Unit.BalanceData.SlotType == ArmySlotType.Big && battleCellState.BattleCell.PlayerLogic.CanControlWeapons && battleCellState.BattleCell.PlayerLogic.IsWeaponsUsedThisTurn)
									{
										GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_weapons_already_used"), 2f);
									}
									else
									{
										HideAndDeselectSpells();
										SelectCell(battleCellState);
									}
								}
								else
								{
									// The cooldown number replaces %cooldown% in the text. For
									// example, Cooldown 2 gives "2", and the selection is cleared.
									GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_unit_in_cooldown").Replace("%cooldown%", battleCellState.BattleCell.Cooldown.ToString()), 2f);
									HideAndDeselectSpells();
									SelectCell(null);
								}
							}
							else
							{
								HideAndDeselectSpells();
								SelectCell(null);
							}
						}
						else if (_selectSpellPanel.SelectedSpell != null)
						{
							HideAndDeselectSpells();
							SelectCell(null);
						}
					});
				}
			}
		}
		// The spell panel is created after the cell click handlers are attached. Those handlers
		// read it only when a click happens, which is after Init has set it. The panel's callback
		// clears the unit selection.
		_selectSpellPanel = base.gameObject.RequireComponent<SelectSpellPanel>();
		_selectSpellPanel.Init(delegate
		{
			SelectCell(null);
		});
		GameObject enemyInfoPanel = base.transform.ForceFindRec("EnemyInfoPanel").gameObject;
		GameObject myInfoPanel = base.transform.ForceFindRec("MyInfoPanel").gameObject;
		if (_battleLogic.BattleController.BattleType is BattleType.PveBattle)
		{
			enemyInfoPanel.SetTextId("PlayerName", "battle_window/pve_enemy");
		}
		else
		{
			GameUtils.SetPlayerInfo(GameManager.NetworkConnection, enemyInfoPanel, enemy.Player.PlayerId, null);
		}
		GameUtils.SetPlayerInfo(GameManager.NetworkConnection, myInfoPanel, my.Player.PlayerId, null);
		myInfoPanel.SetVisible("HeroTentIcon", false);
		myInfoPanel.SetVisible("CastleIcon", false);
		enemyInfoPanel.SetVisible("HeroTentIcon", false);
		enemyInfoPanel.SetVisible("CastleIcon", false);
		myInfoPanel.SetVisible("LootPanel", false);
		enemyInfoPanel.SetVisible("LootPanel", false);
		myInfoPanel.SetVisible("RewardPanel", false);
		enemyInfoPanel.SetVisible("RewardPanel", false);
		myInfoPanel.SetVisible("ArmySizePanel", false);
		enemyInfoPanel.SetVisible("ArmySizePanel", false);
		myInfoPanel.SetVisible("SupportSizePanel", false);
		enemyInfoPanel.SetVisible("SupportSizePanel", false);
		// The attacker and defender slots start as the local player and the enemy. In raids they
		// are swapped when the local player is not PriorityPlayer, so the attacker panel there
		// always belongs to the priority player.
		_attacker = my;
		_defender = enemy;
		_attackerInfoPanel = myInfoPanel;
		_defenderInfoPanel = enemyInfoPanel;
		if (_battleLogic.BattleController.BattleType is BattleType.RaidBattle)
		{
			if (_attacker != _battleLogic.BattleController.PriorityPlayer)
			{
				Utils.Swap(ref _attacker, ref _defender);
				Utils.Swap(ref _attackerInfoPanel, ref _defenderInfoPanel);
			}
			_attackerInfoPanel.SetVisible("HeroTentIcon", true);
			_defenderInfoPanel.SetVisible("CastleIcon", true);
			_attackerInfoPanel.SetVisible("RewardPanel", true);
			_defenderInfoPanel.SetVisible("LootPanel", true);
			_defenderInfoPanel.SetVisible("RewardPanel", true);
		}
		else if (_battleLogic.BattleController.BattleType is BattleType.PveBattle)
		{
			myInfoPanel.SetVisible("HeroTentIcon", true);
			enemyInfoPanel.SetVisible("HeroTentIcon", true);
			enemyInfoPanel.SetVisible("RewardPanel", true);
		}
		else if (_battleLogic.BattleController.BattleType is BattleType.OnlineBattle)
		{
			myInfoPanel.SetVisible("HeroTentIcon", true);
			enemyInfoPanel.SetVisible("HeroTentIcon", true);
		}
		else
		{
			myInfoPanel.SetVisible("HeroTentIcon", true);
			enemyInfoPanel.SetVisible("HeroTentIcon", true);
		}
		// Raid and PvE both show the defender's RewardLoot. In raids, UpdateView then refreshes
		// the attacker reward and defender loot every frame.
		if (_attacker != null && _defender != null && _battleLogic.BattleController.BattleType is BattleType.RaidBattle)
		{
			_defenderInfoPanel.SetItemStorage("RewardPanel", _defender.Player.RewardLoot);
		}
		else if (_attacker != null && _defender != null && _battleLogic.BattleController.BattleType is BattleType.PveBattle)
		{
			_defenderInfoPanel.SetItemStorage("RewardPanel", _defender.Player.RewardLoot);
		}
		// Replays get Exit instead of Withdraw and no timer or spells button. In live battles
		// Withdraw is hidden while the initial tutorial is still due.
		if (_battleLogic.IsReplayMode)
		{
			base.gameObject.SetVisible("Withdraw", false);
			base.gameObject.SetVisible("Exit", true);
			_timer.SetVisible(false);
			base.gameObject.SetVisible("SpellsButton", false);
		}
		else
		{
			base.gameObject.SetVisible("Withdraw", !GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial));
			base.gameObject.SetVisible("Exit", false);
			_timer.SetVisible(true);
			_timer.SetVisible("Shield", false);
			_timer.SetVisible("Hourglass", true);
		}
		base.gameObject.SetVisible("UseUnitAbility", false);
		_turnStartTime = Time.time;
		// Withdraw is refused unless the local player can move. A zero price, or a training
		// battle, gets a yes/no confirmation; otherwise a window offers a free and a paid option.
		base.gameObject.ApplyClickAction("Withdraw", delegate
		{
			if (!IsReadyToMove)
			{
				GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_cant_withdraw"), 2f);
			}
			else
			{
				ItemStorage battleWithdrawPrice = Balance.CommonBalance.GetBattleWithdrawPrice(GameManager.NetworkConnection.PrivateProfile);
				if (battleWithdrawPrice.IsZero() || _battleLogic.BattleController.BattleType is BattleType.TrainingBattle)
				{
					GameManager.WindowManager.Create<YesNoMessageBox>("SystemWindows/YesNoMessageBox", delegate(YesNoMessageBox msgBox)
					{
						msgBox.IsModal = true;
						msgBox.IsDeleteOnStop = true;
						msgBox.Run();
						msgBox.Layer = WindowLayers.SystemMessages;
						msgBox.Text = GameEngine.Localization.GetTextForce("battle_window/withdraw_free");
						msgBox.OnCloseEvent += delegate(bool yes)
						{
							if (yes)
							{
								_battleLogic.ExecuteCmd(new BattleCmdWithdrawBattle
								{
									PlayerId = _battleLogic.MyPlayerLogic.Player.PlayerId
								});
							}
						};
					});
				}
				else
				{
					GameManager.WindowManager.Create<Window>("Windows/BattleWithdrawWindow", delegate(Window wnd)
					{
						wnd.IsDeleteOnStop = true;
						wnd.IsModal = true;
						wnd.Run();
						wnd.gameObject.ApplyClickAction("FreeButton", delegate
						{
							wnd.Stop();
							_battleLogic.ExecuteCmd(new BattleCmdWithdrawBattle
							{
								PlayerId = _battleLogic.MyPlayerLogic.Player.PlayerId
							});
						});
						wnd.gameObject.ApplyClickAction("PaidButton", delegate
						{
							// The paid option first checks the profile holds the price, then
							// spends it locally, then sends the withdraw with PaidPrice set. With
							// too little currency the window stays open and a message appears.
							if (GameManager.NetworkConnection.PrivateProfile.Items.IsEnough(battleWithdrawPrice))
							{
								wnd.Stop();
								GameManager.NetworkConnection.PrivateProfile.Spend(string.Empty, battleWithdrawPrice);
								_battleLogic.ExecuteCmd(new BattleCmdWithdrawBattle
								{
									PlayerId = _battleLogic.MyPlayerLogic.Player.PlayerId,
									PaidPrice = battleWithdrawPrice
								});
							}
							else
							{
								GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_not_enough_premium"), 2f);
							}
						});
						wnd.gameObject.SetItemStorage("PaidButton", battleWithdrawPrice, GameManager.NetworkConnection.PrivateProfile.Items, false);
					});
				}
			}
		});
		// The shield on the timer holds the turn. It is refused during army setup. When the grid
		// denies a hold, the message depends on the enemy's TurnsToActivateHoldTurn: above 1 it
		// means the hold is blocked in reply, otherwise the hold was already used twice.
		_timer.ApplyClickAction("Shield", delegate
		{
			if (_battleLogic.BattleController.NeedChooseArmy)
			{
				GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification, GameEngine.Localization.GetTextForce("popup_cant_skip_turn_while_army_setup"), 2f);
			}
			else if (_battleLogic.BattleController.Grid.CanHoldTurn())
			{
				BattleCmdHoldTurn battleCmdHoldTurn = new BattleCmdHoldTurn();
				_battleLogic.ExecuteCmd(battleCmdHoldTurn);
			}
			else
			{
				if (enemy.TurnsToActivateHoldTurn > 1)
				{
					GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_cant_hold_turn_in_reply"), 2f);
				}
				else
				{
					GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_cant_hold_turn_twice"), 2f);
				}
			}
		});
		// Exit (shown only in replays) disposes the battle logic and closes the window, after the
		// stop function allows it.
		base.gameObject.ApplyClickAction("Exit", delegate
		{
			RequestStop(delegate
			{
				GameManager.NetworkConnection.DisposeBattleLogic();
				Stop();
			});
		});
		base.gameObject.ApplyClickAction("Background", delegate
		{
			HideAndDeselectSpells();
			SelectCell(null);
		});
		// The auto-move toggle is visible only outside replays, after the automove quest is
		// Completed or Finished, and only in Online or Pve battles unless cheats are on. It always
		// starts off.
		_autoMoveActive = false;
		Toggle autoMoveToggle = base.transform.ForceFindRec("AutoMove").GetComponent<Toggle>();
		if (autoMoveToggle != null)
		{
			bool showToggle = false;
			Quest data = Balance.QuestBalance.GetData("tutorial_automove");
			if (data != null && (data.GetState(GameManager.NetworkConnection.QuestExecutionContext) == QuestState.Completed || data.GetState(GameManager.NetworkConnection.QuestExecutionContext) == QuestState.Finished))
			{
				showToggle = true;
			}
			autoMoveToggle.gameObject.SetVisible(!_battleLogic.IsReplayMode && showToggle && (_battleLogic.BattleController.BattleType.Type == BattleTypeId.Online || _battleLogic.BattleController.BattleType.Type == BattleTypeId.Pve || Cheats.Enabled));
			autoMoveToggle.gameObject.SetToggleActive(false);
			autoMoveToggle.gameObject.ApplyClickAction(delegate(bool isOn)
			{
				// Only VIP players can switch auto move. A non-VIP turning it on has the toggle
				// forced back off. Turning it off never needs VIP.
				if (_battleLogic.MyPlayerLogic.Player.VipActivated)
				{
					_autoMoveActive = isOn;
					GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce(isOn ? "popup_message_automove_activated" : "popup_message_automove_deactivated"), 2f);
				}
				else if (isOn)
				{
					autoMoveToggle.isOn = false;
					GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_automove_vip_required"), 2f);
				}
			});
		}
		UpdateView();
		GameManager.Instance.StartCoroutine(PlayIntroAnim());
		Debug.Log("battlewindow init2");
	}

	/// <summary>
	/// Starts cell intro animations in a stagger, then waits for all of them to end. It then shows
	/// the army-setup text if needed, enters WaitingForMove and may open the first tutorial step.
	/// Init starts it, and OnUpdate does nothing while it runs.
	/// </summary>
	private IEnumerator PlayIntroAnim()
	{
		_battleState = BattleState.Intro;
		float startTime = Time.time;
		base.gameObject.PlayAnimation("Intro");
		foreach (KeyValuePair<PlayerLogic, ArmySquadPanel> armyPanel in _armyPanels)
		{
			using (IEnumerator<ArmyCell> enumerator = armyPanel.Value.Cells.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ArmyCell current = enumerator.Current;
					BattleCellState cellState = current.gameObject.GetComponent<BattleCellState>();
					cellState.gameObject.PlayAnimation("Intro");
					cellState.gameObject.StopAnimation("Intro");
				}
			}
		}
		// A living fortification on either side keeps the small-slot stagger as is. Without one,
		// every small-slot delay is shifted five steps earlier.
		bool hasWalls = false;
		foreach (KeyValuePair<PlayerLogic, ArmySquadPanel> armyPanel in _armyPanels)
		{
			using (IEnumerator<ArmyCell> enumerator = armyPanel.Value.Cells.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ArmyCell current = enumerator.Current;
					BattleCellState cellState = current.gameObject.GetComponent<BattleCellState>();
					if (cellState.BattleCell.SlotBalance.Type == ArmySlotType.Fortification && cellState.BattleCell.Hp > 0)
					{
						hasWalls = true;
					}
				}
			}
		}
		List<BattleCellState> startedSlots = new List<BattleCellState>();
		bool allStarted = false;
		// Each frame starts every cell whose delay has passed and sets its animation time to the
		// lateness, so a cell that starts late on a slow frame still lines up with the schedule.
		// The loop ends after the frame in which no cell was left waiting.
		while (!allStarted)
		{
			allStarted = true;
			foreach (KeyValuePair<PlayerLogic, ArmySquadPanel> armyPanel in _armyPanels)
			{
				using (IEnumerator<ArmyCell> enumerator = armyPanel.Value.Cells.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ArmyCell current = enumerator.Current;
						BattleCellState cellState = current.gameObject.GetComponent<BattleCellState>();
						if (startedSlots.Contains(cellState))
						{
							continue;
						}
						float elapsed = Time.time - startTime;
						float delay = 0f;
						if (cellState.BattleCell.SlotBalance.Type == ArmySlotType.Big)
						{
							delay = ((!(cellState.BattleCell.SlotBalance.Edid == "left_0")) ? 0.02f : 0f);
						}
						else
						{
							float stepDelay = 0.05f;
							// Small slots wait (X + Y*5) steps of 0.05s. For example, X 2 and Y 1
							// give 7 steps, or 0.35s. Without walls this becomes 2 steps, or 0.1s,
							// and negative delays start at once. Big slots start at 0s for
							// "left_0" and 0.02s for the rest.
							int staggerIndex = cellState.BattleCell.SlotBalance.X + cellState.BattleCell.SlotBalance.Y * 5;
							if (!hasWalls)
							{
								staggerIndex -= 5;
							}
							delay = (float)staggerIndex * stepDelay;
						}
						if (elapsed > delay)
						{
							cellState.gameObject.PlayAnimation("Intro");
							cellState.gameObject.SetAnimationTime("Intro", elapsed - delay);
							startedSlots.Add(cellState);
							// Enemy cells are put into their invisible state as they start. After
							// the intro only own cells are switched back, so enemy cells stay in
							// that state.
							if (cellState.BattleCell.PlayerLogic != _battleLogic.MyPlayerLogic)
							{
								cellState.UpdateInvisible(true);
							}
						}
						else
						{
							allStarted = false;
						}
					}
				}
			}
			yield return new WaitForEndOfFrame();
		}
		// The cells are awaited in start order, which ends only after every intro animation has
		// stopped.
		foreach (BattleCellState c in startedSlots)
		{
			while (c.gameObject.IsAnimationPlaying("Intro"))
			{
				yield return new WaitForEndOfFrame();
			}
		}
		foreach (BattleCellState c in startedSlots)
		{
			if (c.BattleCell.PlayerLogic == _battleLogic.MyPlayerLogic)
			{
				c.UpdateInvisible(false);
			}
		}
		if (_battleLogic.BattleController.NeedChooseArmy)
		{
			base.gameObject.PlayAnimation("ShowPhaseText");
			base.gameObject.SetText("PhaseText", GameEngine.Localization.GetTextForce("battle_window/army_setup_phase"));
			_needShowFinishArmySetupAnim = true;
			while (base.gameObject.IsAnimationPlaying("ShowPhaseText"))
			{
				yield return new WaitForEndOfFrame();
			}
		}
		SwitchToWaitingForMove();
		UpdatePlayerTurnAnim(false);
		// The first tutorial suggestion uses fixed grid positions: the own unit at (3,1) attacks
		// the enemy cell at (2,1).
		if (GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial))
		{
			GameManager.TutorialManager.ShowTutorial(GameEngine.Localization.GetTextForce("tutorial_battle_intro"), delegate
			{
				ArmyCell cell = FindArmyCell(_battleLogic.MyPlayerLogic.GetCell(new Vector2di(2, 0)));
				ShowBattleTutorial(new BattleCmdPrimaryAction
				{
					SrcCell = _battleLogic.MyPlayerLogic.GetCell(new Vector2di(3, 1)).CellId,
					DestPlayerId = FindEnemyFor(_battleLogic.MyPlayerLogic).Player.PlayerId,
					DestCell = FindEnemyFor(_battleLogic.MyPlayerLogic).GetCell(new Vector2di(2, 1)).CellId
				}, string.Empty);
			});
		}
	}

	/// <summary>
	/// Plays the phase text twice in a row, first for the end of army setup and then for the battle
	/// phase. OnUpdate's event processing waits while either is playing.
	/// </summary>
	private IEnumerator ShowBattleStartAnim()
	{
		base.gameObject.PlayAnimation("ShowPhaseText");
		base.gameObject.SetText("PhaseText", GameEngine.Localization.GetTextForce("battle_window/army_setup_phase_finished"));
		while (base.gameObject.IsAnimationPlaying("ShowPhaseText"))
		{
			yield return new WaitForEndOfFrame();
		}
		base.gameObject.PlayAnimation("ShowPhaseText");
		base.gameObject.SetText("PhaseText", GameEngine.Localization.GetTextForce("battle_window/battle_phase"));
		while (base.gameObject.IsAnimationPlaying("ShowPhaseText"))
		{
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// In the initial tutorial, after 6 seconds of the turn without a visible tutorial, it asks a
	/// one-depth AI for a move. A primary action is shown as a suggestion with the "_2" text
	/// variant; any other command type shows nothing.
	/// </summary>
	private void TryShowAdditionalBattleTutorial()
	{
		if (GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial) && !GameManager.TutorialManager.IsTutorialVisible)
		{
			float idleTime = Time.time - _turnStartTime;
			if (!(idleTime < 6f))
			{
				AiController aiController = new AiController(_battleLogic.MyPlayerLogic.Player, _battleLogic.BattleController, new MathLib.Random());
				BattleCmdPrimaryAction battleCmdPrimaryAction = aiController.Think(false, false, 1, int.MaxValue, 0) as BattleCmdPrimaryAction;
				if (battleCmdPrimaryAction == null)
				{
					return;
				}
				ArmyCell cell = FindArmyCell(_battleLogic.MyPlayerLogic.GetCell(new Vector2di(2, 0)));
				ShowBattleTutorial(battleCmdPrimaryAction, "_2");
			}
		}
	}

	/// <summary>
	/// Stores the suggestion and clears any selection and spell. It then points the tutorial at the
	/// suggested source cell; SelectCell shows the target step once that cell is selected.
	/// </summary>
	private void ShowBattleTutorial(BattleCmdPrimaryAction cmd, string textIdPostfix)
	{
		_tutorialBattleCmd = cmd;
		_tutorialBattleCmdTextIdPostfix = textIdPostfix;
		SelectCell(null);
		HideAndDeselectSpells();
		GameManager.TutorialManager.ShowTutorial(new TutorDesc
		{
			Obj = FindArmyCell(_battleLogic.MyPlayerLogic.GetCell(_tutorialBattleCmd.SrcCell)).gameObject,
			Message = GameEngine.Localization.GetTextForce("tutorial_battle_choose_unit" + _tutorialBattleCmdTextIdPostfix)
		});
	}

	/// <summary>
	/// In live battles, a connect message appears only once the enemy's loading progress is exactly
	/// 1. A disconnect both shows a message and opens the disconnected window.
	/// </summary>
	private void Enemy_PlayerNetworkStateEvent(BattleCmdNetworkState arg)
	{
		if (!_battleLogic.IsReplayMode)
		{
			if (arg.PlayerState == BattleCmdNetworkState.State.ReplayedOrConnectedWithAi)
			{
				GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification, GameEngine.Localization.GetTextForce("popup_message_ai_connected"), 2f);
			}
			else if (arg.PlayerState == BattleCmdNetworkState.State.Connected && arg.LoadingProgress == 1m)
			{
				GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification, GameEngine.Localization.GetTextForce("popup_message_player_connected"), 2f);
			}
			else if (arg.PlayerState == BattleCmdNetworkState.State.Disconnected)
			{
				GameManager.PopupMessages.ShowMessage(PopupMessageType.Notification, GameEngine.Localization.GetTextForce("popup_message_player_disconnected"), 2f);
				ShowEnemyDisconnectedWindow();
			}
		}
	}

	/// <summary>
	/// Keeps at most one disconnected window: a newly created window deletes the one stored before
	/// it. OnUpdate keeps resetting the turn timer while the stored window is alive.
	/// </summary>
	private void ShowEnemyDisconnectedWindow()
	{
		GameManager.WindowManager.Create<EnemyDisconnectedWindow>("Windows/EnemyDisconnectedWindow", delegate(EnemyDisconnectedWindow wnd)
		{
			wnd.IsModal = true;
			wnd.IsDeleteOnStop = true;
			wnd.Run();
			if ((bool)_enemyDisconnectedWindow)
			{
				_enemyDisconnectedWindow.Delete();
			}
			_enemyDisconnectedWindow = wnd;
		});
	}

	/// <summary>
	/// Deactivates every cell whose balance slot, looked up by cell id, is a fortification. A
	/// deactivated cell plays no intro and takes no clicks.
	/// </summary>
	private void HideWalls(ArmySquadPanel squadToHideWalls)
	{
		foreach (ArmyCell cell in squadToHideWalls.Cells)
		{
			if (Balance.ArmySlotsBalance.GetData(cell.CellId).Type == ArmySlotType.Fortification)
			{
				cell.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// A disabled target does nothing. Otherwise a selected spell is cast first, then an applicable
	/// skill of the selected unit is used, and only then a primary action is sent. The first two
	/// clear the selection; the primary action leaves it, since EndOfCmd reselects.
	/// </summary>
	private void Attack(BattleCellState battleCellState)
	{
		if (!battleCellState.Enabled)
		{
			return;
		}
		Heroes.Common.Balance.UnitSkill appliableSkill = GetAppliableSkill(battleCellState.BattleCell);
		if (_selectSpellPanel.SelectedSpell != null)
		{
			_battleLogic.ExecuteCmd(new BattleCmdSpellCast
			{
				Spell = _selectSpellPanel.SelectedSpell,
				DestPlayerId = battleCellState.BattleCell.PlayerLogic.Player.PlayerId,
				DestCell = battleCellState.BattleCell.CellId
			});
			SelectCell(null);
			HideAndDeselectSpells();
			return;
		}
		if (appliableSkill != null)
		{
			_battleLogic.ExecuteCmd(new BattleCmdAbilityUsage
			{
				SrcCell = _activeCellState.BattleCell.CellId,
				DestPlayerId = battleCellState.BattleCell.PlayerLogic.Player.PlayerId,
				DestCell = battleCellState.BattleCell.CellId,
				AbilityId = Array.IndexOf(_activeCellState.BattleCell.Unit.BalanceData.Skills, appliableSkill)
			});
			SelectCell(null);
			HideAndDeselectSpells();
			return;
		}
		_battleLogic.ExecuteCmd(new BattleCmdPrimaryAction
		{
			SrcCell = _activeCellState.BattleCell.CellId,
			DestPlayerId = battleCellState.BattleCell.PlayerLogic.Player.PlayerId,
			DestCell = battleCellState.BattleCell.CellId
		});
	}

	private void HideAndDeselectSpells()
	{
		_selectSpellPanel.Hide();
		_selectSpellPanel.SelectSpell(null);
	}

	/// <summary>
	/// Selecting the current cell again clears it, and a new non-null selection plays the select
	/// sound. Afterwards the controller's ActiveCell, if any, overrides the result. The
	/// UseUnitAbility button is hidden and re-shown only for a selected unit with an ally-target
	/// skill while no ability has been used.
	/// </summary>
	private void SelectCell(BattleCellState battleCellState)
	{
		if (_activeCellState != battleCellState)
		{
			_activeCellState = battleCellState;
			if (battleCellState != null)
			{
				GameEngine.SoundManager.PlaySound("BattleMisc/select_unit");
			}
		}
		else
		{
			_activeCellState = null;
		}
		if (_battleLogic.BattleController.ActiveCell != null)
		{
			_activeCellState = FindArmyCell(_battleLogic.BattleController.ActiveCell).GetComponent<BattleCellState>();
		}
		_activeUnitAbility = -1;
		base.gameObject.SetVisible("UseUnitAbility", false);
		if (_activeCellState != null && !_battleLogic.BattleController.AbilityUsed)
		{
			// Only the first skill that targets allies gets the button. The break leaves i at that
			// index, so every click of the button toggles _activeUnitAbility between that index
			// and -1.
			for (int i = 0; i < _activeCellState.BattleCell.Unit.BalanceData.Skills.Length; i++)
			{
				Heroes.Common.Balance.UnitSkill unitSkill = _activeCellState.BattleCell.Unit.BalanceData.Skills[i];
				if (unitSkill.Targets == Heroes.Common.Balance.Targets.CastOnAllies)
				{
					base.gameObject.SetVisible("UseUnitAbility", true);
					base.gameObject.ApplyClickAction("UseUnitAbility", delegate
					{
						if (_activeUnitAbility == -1)
						{
							_activeUnitAbility = i;
						}
						else
						{
							_activeUnitAbility = -1;
						}
						_animController.ActivateCurrentCell();
					});
					break;
				}
			}
		}
		_animController.ActivateCurrentCell();
		// Second tutorial step: after the suggested source is selected, the target cell is
		// highlighted. Clicks pass only to enabled enemy cells, and the stored suggestion is then
		// cleared.
		if (GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial) && _tutorialBattleCmd != null && _activeCellState != null && _activeCellState.BattleCell.PlayerLogic == _battleLogic.MyPlayerLogic)
		{
			PlayerLogic playerLogic = FindEnemyFor(_battleLogic.MyPlayerLogic);
			ArmySquadPanel enemyArmyPanel = FindArmyPanel(playerLogic);
			GameManager.TutorialManager.ShowTutorial(new TutorDesc
			{
				Obj = FindArmyCell(playerLogic.GetCell(_tutorialBattleCmd.DestCell)).gameObject,
				Message = GameEngine.Localization.GetTextForce("tutorial_battle_choose_target" + _tutorialBattleCmdTextIdPostfix),
				CanClickCallback = (GameObject obj) => enemyArmyPanel.Cells.Any((ArmyCell cell) => cell.gameObject == obj && cell.GetComponent<BattleCellState>().Enabled)
			});
			_tutorialBattleCmd = null;
		}
	}

	/// <summary>
	/// The effects container is deactivated so that its children serve only as templates.
	/// ShowTextEffect and the spell effect clone them and parent the clones to this window.
	/// </summary>
	protected override void OnInitialize()
	{
		base.OnInitialize();
		_effects = base.transform.FindRec("Effects");
		_effects.gameObject.SetActive(false);
		_timer = base.transform.ForceFindRec("Timer").gameObject;
		_withdrawButton = base.transform.ForceFindRec("Withdraw").gameObject;
		base.gameObject.Process("Mana", delegate(GameObject obj)
		{
			_manaObjects.Add(obj);
		});
	}

	public override void Run()
	{
		base.Run();
		GameManager.GameModeSwitcher.TopGamePanel.gameObject.SetVisible(false);
	}

	public override void Stop()
	{
		base.Stop();
		GameManager.GameModeSwitcher.TopGamePanel.gameObject.SetVisible(true);
		GameEngine.Instance().UnloadUnusedAssets();
	}

	public override void GoBack()
	{
		Utils.Quit();
	}

	private bool IsPhaseAnimPlaying()
	{
		return base.gameObject.IsAnimationPlaying("ShowPhaseText");
	}

	/// <summary>
	/// In WaitingForMove it runs the turn countdown, event processing, tutorials, auto move and
	/// timeout actions. AnimatingMove only holds the timer. Apart from Intro, every state then
	/// advances logic, refreshes panels, timer and mana, and checks for the end of the battle.
	/// </summary>
	protected override void OnUpdate()
	{
		base.OnUpdate();
		switch (_battleState)
		{
		case BattleState.WaitingForMove:
		{
			if (_battleLogic == null)
			{
				break;
			}
			if (!_battleLogic.BattleController.IsInProcessing)
			{
				// Events wait for the random start-of-turn delay and for any phase text to finish
				// playing.
				if (_aiTurnDelay > 0f)
				{
					_aiTurnDelay -= Time.deltaTime;
				}
				if (_aiTurnDelay <= 0f && !IsPhaseAnimPlaying())
				{
					_battleLogic.ProcessEvents();
				}
				if (_battleLogic.BattleController.ActivePlayer == _battleLogic.MyPlayerLogic)
				{
					if (!GameManager.TutorialManager.IsTutorialVisible && GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial))
					{
						// The timer tutorial appears once, on a local turn after the first move of
						// the initial tutorial.
						if (!_tutorialTimerShowed && _battleLogic.BattleController.Log.CurrentMoveNumber > 1)
						{
							_tutorialTimerShowed = true;
							GameManager.TutorialManager.ShowTutorial(new TutorDesc
							{
								Obj = _timer.transform.FindRec("Shield").gameObject,
								Message = GameEngine.Localization.GetTextForce("tutorial_battle_timer"),
								ClickType = TutorClickType.FinishOnAnyClickAndPassthroughToObj
							});
						}
					}
					if (!GameManager.TutorialManager.IsTutorialVisible && GameManager.TutorialManager.ShouldShowQuestTutorial("tutorial_automove"))
					{
						GameManager.TutorialManager.ShowTutorial(new TutorDesc
						{
							Obj = base.transform.ForceFindRec("AutoMove").gameObject,
							Message = GameEngine.Localization.GetTextForce("tutorial_automove"),
							ClickType = TutorClickType.FinishOnAnyClick,
							OnFinish = delegate
							{
								GameManager.TutorialManager.SetQuestTutorialShowed("tutorial_automove");
							}
						});
					}
					if (!GameManager.TutorialManager.IsTutorialVisible && !_autoMoveActive && GameManager.TutorialManager.ShouldShowQuestTutorial("tutorial_magic"))
					{
						// Picks the living own cell with the lowest Hp below its original Hp. Each
						// cell that is lower than the current pick replaces it, and a fully
						// healthy army picks none.
						foreach (BattleCell cell in _battleLogic.MyPlayerLogic.Cells)
						{
							if (cell.Hp > 0 && cell.Hp < cell.OriginalHp && (_tutorialCellToHeal == null || _tutorialCellToHeal.Hp > cell.Hp))
							{
								_tutorialCellToHeal = cell;
							}
						}
						if (_tutorialCellToHeal != null)
						{
							// The quest tutorial is marked as shown before its chain starts, so
							// later frames cannot start it again. The steps go cell, spells
							// button, life school, the "cure" spell, then the cell again; the
							// spell step is skipped if that spell has no button.
							GameManager.TutorialManager.SetQuestTutorialShowed("tutorial_magic");
							HideAndDeselectSpells();
							GameManager.TutorialManager.ShowTutorial(new TutorDesc
							{
								Obj = FindArmyCell(_tutorialCellToHeal).gameObject,
								Message = GameEngine.Localization.GetTextForce("tutorial_magic_1_intro"),
								ClickType = TutorClickType.FinishOnAnyClick,
								OnFinish = delegate
								{
									GameManager.TutorialManager.ShowTutorial(new TutorDesc
									{
										Obj = base.transform.FindRec("SpellsButton").gameObject,
										Message = GameEngine.Localization.GetTextForce("tutorial_magic_2_button"),
										ClickType = TutorClickType.Default,
										OnFinish = delegate
										{
											GameManager.TutorialManager.ShowTutorial(new TutorDesc
											{
												Obj = _selectSpellPanel.GetSchoolButtonParent(MagicSchool.Life),
												Message = GameEngine.Localization.GetTextForce("tutorial_magic_3_schools"),
												ClickType = TutorClickType.FinishOnAnyClick,
												OnFinish = delegate
												{
													GameObject spellParent = _selectSpellPanel.GetSpellParent("cure");
													if ((bool)spellParent)
													{
														GameManager.TutorialManager.ShowTutorial(new TutorDesc
														{
															Obj = spellParent,
															Message = GameEngine.Localization.GetTextForce("tutorial_magic_4_spell"),
															ClickType = TutorClickType.Default,
															OnFinish = delegate
															{
																GameManager.TutorialManager.ShowTutorial(new TutorDesc
																{
																	Obj = FindArmyCell(_tutorialCellToHeal).gameObject,
																	Message = GameEngine.Localization.GetTextForce("tutorial_magic_5_unit"),
																	ClickType = TutorClickType.Default,
																	OnFinish = delegate
																	{
																	}
																});
															}
														});
													}
												}
											});
										}
									});
								}
							});
						}
					}
					// Set by AnimateDamage when a heal lands on the chosen cell. This last step
					// runs once and then releases the cell.
					if (!GameManager.TutorialManager.IsTutorialVisible && _tutorialShouldShowFinalHeal)
					{
						_tutorialShouldShowFinalHeal = false;
						GameManager.TutorialManager.ShowTutorial(new TutorDesc
						{
							Obj = FindArmyCell(_tutorialCellToHeal).gameObject,
							Message = GameEngine.Localization.GetTextForce("tutorial_magic_6_heal"),
							ClickType = TutorClickType.FinishOnAnyClickAndPassthroughToObj,
							OnFinish = delegate
							{
							}
						});
						_tutorialCellToHeal = null;
					}
					if (GameManager.TutorialManager.IsTutorialVisible || _enemyDisconnectedWindow.IsAlive())
					{
						_turnStartTime = Time.time;
					}
					TryShowAdditionalBattleTutorial();
					// Auto move is requested only when it is on, it is the local turn, no request
					// is pending, no events are queued, no tutorial or phase text is showing and
					// the controller is idle. The screen stays locked until the server replies.
					if (!GameManager.TutorialManager.IsTutorialVisible && _battleLogic.BattleController.State == BattleControllerState.WaitingForMove && _battleLogic.BattleController.ActivePlayer == _battleLogic.MyPlayerLogic && _autoMoveActive && !_autoMoveInProcess && !_battleLogic.HasPendingEvents && !_battleLogic.BattleController.IsInProcessing && !IsPhaseAnimPlaying())
					{
						_autoMoveInProcess = true;
						GameManager.Instance.LockScreen();
						GameManager.NetworkConnection.Protocol.SendBsonOperation(new BattleCmdMakeAutoMove(), delegate
						{
							_autoMoveInProcess = false;
							GameManager.Instance.UnlockScreen();
						});
					}
					// When the turn runs out, army setup places a random valid unit. Outside setup
					// the turn is held if allowed; otherwise an AI picks the move.
					if (!GameManager.TutorialManager.IsTutorialVisible && _turnStartTime + (float)Balance.UnitsBalance.TimePerTurn.Seconds < Time.time)
					{
						if (_battleLogic.BattleController.NeedChooseArmy)
						{
							if (_battleLogic.BattleController.NeedChooseArmy)
							{
								List<BattleCmdSetUnit> setUnitCmds = new List<BattleCmdSetUnit>();
								// The units are shuffled, every valid (empty cell, unit) pair is
								// collected, and one pair is picked at random.
								List<Unit> shuffledUnits = new List<Unit>(_battleLogic.MyPlayerLogic.Player.AvailableUnits);
								shuffledUnits.Shuffle();
								for (int j = 0; j < _battleLogic.BattleController.ActivePlayer.Cells.Length; j++)
								{
									BattleCell battleCell = _battleLogic.BattleController.ActivePlayer.Cells[j];
									if (battleCell.Hp != 0)
									{
										continue;
									}
									foreach (Unit item in shuffledUnits)
									{
										try
										{
											battleCell.PlayerLogic.BattleController.Grid.ValidateSetUnitInCell(battleCell, item);
											setUnitCmds.Add(new BattleCmdSetUnit
											{
												DestCell = battleCell.CellId,
												Unit = item
											});
										}
										catch
										{
										}
									}
								}
								// This assumes at least one valid placement; with none, setUnitCmds is
								// empty and Next(0) cannot choose a command.
								_battleLogic.ExecuteCmd(setUnitCmds[MathLib.Random.Global.Next(setUnitCmds.Count)]);
							}
						}
						else if (_battleLogic.BattleController.Grid.CanHoldTurn())
						{
							_battleLogic.ExecuteCmd(new BattleCmdHoldTurn());
						}
						else
						{
							// A fresh AiController thinks for the local player with a depth of 1,
							// and its command is executed as if the player had chosen it.
							AiController aiController = new AiController(_battleLogic.MyPlayerLogic.Player, _battleLogic.BattleController, new MathLib.Random());
							BattleCmdBase cmd = aiController.Think(false, true, 1, int.MaxValue, 0);
							_battleLogic.ExecuteCmd(cmd);
						}
					}
					else if (Cheats.Enabled && Input.GetKeyDown(KeyCode.F3))
					{
						_battleLogic.ExecuteCmd(new BattleCmdCheatBattle());
					}
				}
			}
			break;
		}
		case BattleState.AnimatingMove:
			// Holding the start time here means time spent animating never reduces the next turn's
			// timer.
			_turnStartTime = Time.time;
			break;
		case BattleState.Intro:
			return;
		}
		_battleLogic.ProcessLogic();
		UpdateView();
		// Fires once after setup ends, when this flag was raised by the intro during army setup.
		if (_needShowFinishArmySetupAnim && !_battleLogic.BattleController.NeedChooseArmy)
		{
			_needShowFinishArmySetupAnim = false;
			StartCoroutine(ShowBattleStartAnim());
		}
		if (!_battleLogic.IsReplayMode)
		{
			_timer.SetVisible("Shield", IsReadyToMove);
			_timer.SetVisible("Hourglass", !IsReadyToMove);
			_withdrawButton.SetInteractable(!GameManager.TutorialManager.ShouldShowTutorial(TutorialId.Initial));
		}
		// Remaining fraction of the turn, floored at 0. For example, a 30s turn with 12s used
		// gives 18/30 = 0.6 fill.
		float timeLeft = _turnStartTime + (float)Balance.UnitsBalance.TimePerTurn.Seconds - Time.time;
		if (timeLeft < 0f)
		{
			timeLeft = 0f;
		}
		float normalized = timeLeft / (float)Balance.UnitsBalance.TimePerTurn.Seconds;
		_timer.SetProgress("Fill", normalized);
		foreach (GameObject manaObject in _manaObjects)
		{
			manaObject.SetText("Count", _battleLogic.MyPlayerLogic.SpellPoints.ToString());
		}
		CheckFinish();
	}

	/// <summary>
	/// Refreshes the info panels every frame. In raids the attacker's gold loot is taken off the
	/// defender's grabbable loot: 1000 grabbable gold with 300 looted shows 700. In Online and
	/// Training battles army sizes show only during setup, and support sizes always.
	/// </summary>
	private void UpdateView()
	{
		if (_attacker != null && _defender != null)
		{
			if (_battleLogic.BattleController.BattleType is BattleType.RaidBattle)
			{
				ItemStorage items = new ItemStorage(CurrencyItem.Gold, _attacker.LootGold);
				_attackerInfoPanel.SetItemStorage("RewardPanel", items);
				_defenderInfoPanel.SetItemStorage("LootPanel", _defender.Player.GrabbableLoot.Clone().Subtract(items));
			}
			if (_battleLogic.BattleController.BattleType is BattleType.OnlineBattle || _battleLogic.BattleController.BattleType is BattleType.TrainingBattle)
			{
				if (_battleLogic.BattleController.NeedChooseArmy)
				{
					GameObject attackerArmySizePanel = _attackerInfoPanel.SetVisible("ArmySizePanel", true);
					GameObject defenderArmySizePanel = _defenderInfoPanel.SetVisible("ArmySizePanel", true);
					SetArmySizeTexts(attackerArmySizePanel, _attacker);
					SetArmySizeTexts(defenderArmySizePanel, _defender);
				}
				SetSupportSizeTexts(_attackerInfoPanel, _attacker);
				SetSupportSizeTexts(_defenderInfoPanel, _defender);
			}
		}
		UpdateAddUnitsIcons();
	}

	private void UpdateAddUnitsIcons()
	{
		foreach (KeyValuePair<PlayerLogic, ArmySquadPanel> armyPanel in _armyPanels)
		{
			using (IEnumerator<ArmyCell> enumerator = armyPanel.Value.Cells.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ArmyCell current = enumerator.Current;
					BattleCellState cellState = current.gameObject.GetComponent<BattleCellState>();
					if ((bool)cellState)
					{
						cellState.UpdateAddUnitsIcons();
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills %current% and %total% from the player's current and maximum army size, such as "4" and
	/// "7".
	/// </summary>
	private void SetArmySizeTexts(GameObject armySizePanel, PlayerLogic playerLogic)
	{
		armySizePanel.SetText("Text", GameEngine.Localization.GetTextForce("battle_window/army_size").Replace("%current%", playerLogic.GetCurArmySize().ToString()).Replace("%total%", playerLogic.GetMaxArmySize().ToString()));
	}

	/// <summary>
	/// The panel shows only when the battle type grants support capacity. The value shown is
	/// capacity minus the size already used: 10 capacity with 4 used shows 6 left.
	/// </summary>
	private void SetSupportSizeTexts(GameObject panel, PlayerLogic playerLogic)
	{
		int availableSupportUnitsSize = _battleLogic.BattleController.BattleType.GetAvailableSupportUnitsSize(playerLogic);
		if (availableSupportUnitsSize > 0)
		{
			GameObject supportSizePanel = panel.SetVisible("SupportSizePanel", true);
			int usedSize = playerLogic.ComputeDonateUsedSize();
			int sizeLeft = availableSupportUnitsSize - usedSize;
			supportSizePanel.SetText("Text", GameEngine.Localization.GetTextForce("battle_window/support_size").Replace("%left%", sizeLeft.ToString()));
		}
		else
		{
			panel.SetVisible("SupportSizePanel", false);
		}
	}

	/// <summary>
	/// Called after the intro and after every command. On the local turn, when weapons can be
	/// controlled and are unused, it preselects a random living ranged unit that has at least one
	/// valid target. It then enters WaitingForMove.
	/// </summary>
	private void SwitchToWaitingForMove()
	{
		SelectCell(null);
		if (_battleLogic.BattleController.ActivePlayer == _battleLogic.MyPlayerLogic && _battleLogic.BattleController.ActivePlayer.CanControlWeapons && !_battleLogic.BattleController.ActivePlayer.IsWeaponsUsedThisTurn)
		{
			List<BattleCell> candidates = new List<BattleCell>();
			BattleCell[] cells = _battleLogic.MyPlayerLogic.Cells;
			foreach (BattleCell battleCell in cells)
			{
				// Skips cells that are dead, empty or not ranged before the target search.
				if (battleCell.Hp <= 0 || !(battleCell.Unit != null) || battleCell.Unit.BalanceData.AttackType != AttackType.Ranged)
				{
					continue;
				}
				bool canAct = false;
				foreach (PlayerLogic player in _battleLogic.BattleController.Players)
				{
					BattleCell[] playerCells = player.Cells;
					foreach (BattleCell targetCell in playerCells)
					{
						if (BattleCellState.CanPerformAction(battleCell, targetCell))
						{
							canAct = true;
							break;
						}
					}
					if (canAct)
					{
						break;
					}
				}
				if (canAct)
				{
					candidates.Add(battleCell);
				}
			}
			if (candidates.Count > 0)
			{
				candidates.Shuffle();
				SelectCell(FindArmyCell(candidates[0]).GetComponent<BattleCellState>());
			}
		}
		_animController.ActivateCurrentCell();
		_battleState = BattleState.WaitingForMove;
	}

	public void RequestStop(Action onReady)
	{
		_requestStopFn.Invoke(onReady);
	}

	/// <summary>
	/// Runs once per battle end. Replays get a window to restart or close, and live battles get the
	/// results window, whose return to Idle applies the results and closes this window.
	/// </summary>
	private void CheckFinish()
	{
		if (_battleState != BattleState.Finished && _battleLogic.BattleController.State == BattleControllerState.Finished)
		{
			_battleState = BattleState.Finished;
			if (_battleLogic.IsReplayMode)
			{
				GameManager.WindowManager.Create<Window>("Windows/BattleReplayResultsWindow", delegate(Window wnd)
				{
					wnd.IsModal = true;
					wnd.IsDeleteOnStop = true;
					wnd.Run();
					wnd.gameObject.ApplyClickAction("ReplayButton", delegate
					{
						RequestStop(delegate
						{
							wnd.Stop();
							Stop();
							GameManager.NetworkConnection.StartBattleReplay(_battleLogic.ReplayLogEntry, _battleLogic.ReplayLogData);
						});
					});
					wnd.gameObject.ApplyClickActionRec("Close", delegate
					{
						RequestStop(delegate
						{
							wnd.Stop();
							Stop();
							GameManager.NetworkConnection.DisposeBattleLogic();
						});
					});
				});
				return;
			}
			GameManager.WindowManager.Create<BattleResultsWindow>((_battleLogic.BattleController.BattleType is BattleType.TrainingBattle) ? "Windows/TrainingBattleResultsWindow" : "Windows/BattleResultsWindow", delegate(BattleResultsWindow wnd)
			{
				wnd.IsModal = true;
				wnd.IsDeleteOnStop = true;
				wnd.Run();
				BattleResults battleResults = _battleLogic.BattleController.GetBattleResults();
				wnd.Init(_battleLogic.BattleController.BattleType, battleResults);
				wnd.StateChangedEvent += delegate(WindowState oldState, WindowState newState)
				{
					if (newState == WindowState.Idle)
					{
						RequestStop(delegate
						{
							_battleLogic.ApplyBattleResults();
							Stop();
						});
					}
				};
			});
		}
	}

	/// <summary>
	/// Controller callback at the start of executing a command. It moves the window to
	/// AnimatingMove, which halts event processing and the timer until EndOfCmd.
	/// </summary>
	public void BeginOfCmd(IOperation cmd)
	{
		_battleState = BattleState.AnimatingMove;
	}

	public void EndOfCmd()
	{
		// After the finish, the window stays Finished instead of returning to waiting.
		if (_battleState != BattleState.Finished)
		{
			SwitchToWaitingForMove();
		}
	}

	public void BeginOfTurn()
	{
		_turnStartTime = Time.time;
		// A random delay of 200 to 600 ms, scaled to seconds. For example, 350 becomes 0.35s
		// before events are processed in the new turn.
		_aiTurnDelay = (float)MathLib.Random.Global.Next(200, 600) / 1000f;
		UpdatePlayerTurnAnim(false);
	}

	/// <summary>
	/// The active player's panel plays ShowPlayerTurn and the other plays HidePlayerTurn. Panels
	/// swap roles when the active player is not the attacker. With instant set, both jump to their
	/// last frame.
	/// </summary>
	private void UpdatePlayerTurnAnim(bool instant)
	{
		GameObject activePanel = _attackerInfoPanel;
		GameObject inactivePanel = _defenderInfoPanel;
		if (_battleLogic.BattleController.ActivePlayer != _attacker)
		{
			Utils.Swap(ref activePanel, ref inactivePanel);
		}
		activePanel.PlayAnimation("ShowPlayerTurn");
		inactivePanel.PlayAnimation("HidePlayerTurn");
		if (instant)
		{
			activePanel.SetAnimationTime("ShowPlayerTurn", activePanel.GetAnimationLength("ShowPlayerTurn"));
			inactivePanel.SetAnimationTime("HidePlayerTurn", inactivePanel.GetAnimationLength("HidePlayerTurn"));
		}
	}

	/// <summary>
	/// Animates one damage group and returns when every target has been animated and applied.
	/// RecieveDamage hands it to the controller.
	/// </summary>
	private IEnumerator OpenAttackPanel(DamageGroup damageGroup)
	{
		foreach (DamageData damageData in damageGroup.DamageList)
		{
			// Cells to be resurrected are prepared before any animation. AnimateDamage completes
			// the resurrection after applying the damage.
			if (damageData.PlayRessurectAnim)
			{
				BattleCellState cellState = FindArmyCell(damageData.DestCell).GetComponent<BattleCellState>();
				cellState.PrepareToResurrect();
			}
		}
		if (_activeCellState == null)
		{
			// With nothing selected, SelectCell may pick the controller's active cell. Its
			// Activate animation then finishes before the attack plays.
			SelectCell(null);
			while (_activeCellState != null && _activeCellState.gameObject.IsAnimationPlaying("Activate"))
			{
				yield return null;
			}
		}
		// When the first target is the source itself, the group is treated as a self effect, and
		// no source popup or spell effect is shown. The group must contain at least one damage
		// entry.
		bool buffEffectDamage = damageGroup.DamageList[0].DestCell == damageGroup.SrcCell;
		if (!buffEffectDamage)
		{
			if (damageGroup.SrcCell is BattleCell)
			{
				BattleCell srcCell = (BattleCell)damageGroup.SrcCell;
				ArmyCell slot = FindArmyCell(srcCell);
				if (slot != null)
				{
					slot.gameObject.PlayAnimation("Popup");
					// The hit waits until the source popup has run 0.05s or ended. A critical
					// strike shows its text over the source.
					while (slot.gameObject.IsAnimationPlaying("Popup") && slot.gameObject.GetAnimationTime("Popup") < 0.05f)
					{
						yield return null;
					}
					if (damageGroup.CriticalStrike)
					{
						ShowTextEffect(slot, "ChangeHpParent", "RemoveHpEffect", "ChangeHp", GameEngine.Localization.GetTextForce("critical_strike"));
					}
				}
			}
			else if (damageGroup.SrcCell is SpellCell)
			{
				ArmyCell destArmyCell = FindArmyCell(damageGroup.DamageList[0].DestCell);
				// Spell casts clone the cast effect onto the first target, show the spell icon and
				// wait up to 1s of its animation before the hits.
				GameObject effect = UnityEngine.Object.Instantiate(_effects.FindChild("CastSpellEffect").gameObject);
				effect.transform.SetParent(transform, false);
				effect.transform.position = destArmyCell.transform.position;
				effect.SetActive(false);
				effect.SetActive(true);
				GameUtils.SetUnitIcon(effect.transform.ForceFindRec("SpellIcon").gameObject, damageGroup.SrcCell.Unit, GameUtils.UnitIconType.Small);
				effect.AddComponent<DestroyOnFinish>();
				effect.PlayAnimation("CastSpell");
				GameEngine.SoundManager.PlaySound("BattleAttacks/CastSpell");
				while (effect.gameObject.IsAnimationPlaying("CastSpell") && effect.gameObject.GetAnimationTime("CastSpell") < 1f)
				{
					yield return null;
				}
			}
		}
		if (damageGroup.Absorber != null)
		{
			// The absorber is animated first, and targets start 0.2s later.
			_animsActive++;
			GameManager.Instance.StartCoroutine(AnimateDamage(0f, damageGroup, damageGroup.Absorber));
			yield return Wait(0.2f);
		}
		// Targets are sorted by Order, and each waits Order*0.2s: Order 0 hits at once and Order 2
		// after 0.4s. Targets without a damage animation are applied immediately.
		List<DamageData> damageList = new List<DamageData>(damageGroup.DamageList);
		damageList.Sort(delegate(DamageData x, DamageData y)
		{
			return x.Order.CompareTo(y.Order);
		});
		float timeScale = damageList[damageList.Count - 1].Order;
		foreach (DamageData item in damageList)
		{
			if (item.PlayDamageAnim)
			{
				_animsActive++;
				GameManager.Instance.StartCoroutine(AnimateDamage(item.Order * 0.2f, damageGroup, item));
			}
			else
			{
				item.Apply(damageGroup);
			}
		}
		// The source side is applied after every target has been started, before waiting for the
		// animations to finish.
		damageGroup.ApplySrc();
		while (_animsActive > 0)
		{
			yield return null;
		}
	}

	private GameObject ShowTextEffect(ArmyCell cell, string parent, string effect, string anim, string text)
	{
		GameObject textEffect = UnityEngine.Object.Instantiate(_effects.FindChild(effect).gameObject);
		textEffect.transform.SetParent(transform, false);
		textEffect.transform.position = cell.transform.FindRec(parent).position;
		textEffect.SetActive(false);
		textEffect.SetActive(true);
		textEffect.PlayAnimation(anim);
		textEffect.AddComponent<DestroyOnFinish>();
		textEffect.SetText("Text", text);
		return textEffect;
	}

	private void ShowChangeHpEffect(ArmyCell cell, int value)
	{
		string effect = "RemoveHpEffect";
		if (value > 0)
		{
			effect = "AddHpEffect";
		}
		// Sign prefix: a positive value gets "+", a negative one "-", and zero none. A value of
		// -30 shows "-30" using the remove-hp effect.
		ShowTextEffect(cell, "ChangeHpParent", effect, "ChangeHp", ((value < 0) ? "-" : ((value <= 0) ? string.Empty : "+")) + System.Math.Abs(value));
	}

	private void ShowChangeEnergyEffect(ArmyCell cell, int value)
	{
		ShowTextEffect(cell, "ChangeHpParent", "ChangeEnergyEffect", "ChangeHp", ((value < 0) ? "-" : ((value <= 0) ? string.Empty : "+")) + System.Math.Abs(value));
	}

	/// <summary>
	/// After its delay it shows HP and energy changes and plays hit, buff or death animations, then
	/// applies the damage. It decrements _animsActive only after applying, which OpenAttackPanel
	/// waits on.
	/// </summary>
	private IEnumerator AnimateDamage(float timeToWait, DamageGroup damageGroup, DamageData damageData)
	{
		yield return new WaitForSeconds(timeToWait);
		ArmyCell destArmyCell = FindArmyCell(damageData.DestCell);
		if (damageData.Damage != 0)
		{
			// A negative Damage is a heal. A heal on the magic tutorial's cell queues the final
			// tutorial step.
			if (damageData.Damage < 0 && _tutorialCellToHeal != null && damageData.DestCell == _tutorialCellToHeal)
			{
				_tutorialShouldShowFinalHeal = true;
			}
			// Damage is shown as an HP change with the sign flipped: Damage 30 shows "-30", and
			// Damage -15 shows "+15".
			ShowChangeHpEffect(destArmyCell, -damageData.Damage);
		}
		if (damageData.EnergyChange != 0)
		{
			ShowChangeEnergyEffect(destArmyCell, damageData.EnergyChange);
		}
		destArmyCell.gameObject.PlayAnimation("Popup");
		// Cells of the active player play Buffed and every other cell plays Attacked.
		if (damageData.DestCell.PlayerLogic != _battleLogic.BattleController.ActivePlayer)
		{
			destArmyCell.gameObject.PlayAnimation("Attacked");
		}
		else
		{
			destArmyCell.gameObject.PlayAnimation("Buffed");
		}
		bool deathAnim = false;
		// Death is predicted before the damage is applied. A cell with 20 Hp taking 20 plays
		// Death.
		if (damageData.DestCell.Hp - damageData.Damage <= 0)
		{
			destArmyCell.gameObject.PlayAnimation("Death");
			deathAnim = true;
		}
		destArmyCell.gameObject.PlayAnimation(string.Empty);
		string animName = string.Empty;
		AudioClip audioClip = null;
		if (damageData.Damage > 0)
		{
			// A counter strike always uses the melee hit. Otherwise the buff caster's unit, when
			// present, decides the hit animation and sound in place of the source.
			if (damageGroup.CounterStrike)
			{
				animName = "MeleeDamage";
				audioClip = (AssetLoader.LoadAsset("BattleAttacks/MeleeDamage", typeof(AudioClip)) as AudioClip);
			}
			else
			{
				IBattleCell battleCell = damageGroup.SrcCell;
				if (damageGroup.BuffCasterCell != null)
				{
					battleCell = damageGroup.BuffCasterCell;
				}
				animName = battleCell.Unit.BalanceData.DamageAnim;
				audioClip = (AssetLoader.LoadAsset("BattleAttacks/" + battleCell.Unit.BalanceData.DamageSound, typeof(AudioClip)) as AudioClip);
			}
			destArmyCell.gameObject.PlayAnimation(animName);
			// The sound plays only for the Order 0 target or for knight-style splash, so other
			// splash targets stay silent.
			if (damageData.Order == 0f || damageGroup.SrcCell.Unit.BalanceData.SplashDamageType == SplashDamageType.KnightStyle)
			{
				if (audioClip != null)
				{
					GameEngine.SoundManager.PlaySound(audioClip);
				}
			}
		}
		while (destArmyCell.gameObject.IsAnimationPlaying("Attacked") || destArmyCell.gameObject.IsAnimationPlaying("Buffed") || destArmyCell.gameObject.IsAnimationPlaying("Death"))
		{
			yield return null;
		}
		// The damage is applied only after the hit animations end. A dead cell then redraws and
		// plays its reset animation.
		damageData.Apply(damageGroup);
		_animsActive--;
		if (deathAnim)
		{
			destArmyCell.UpdateGraphics();
			destArmyCell.gameObject.PlayAnimation("ResetAfterDeath");
		}
		destArmyCell.GetComponent<BattleCellState>().CompleteResurrect();
		while (destArmyCell.gameObject.IsAnimationPlaying("Attacked") || destArmyCell.gameObject.IsAnimationPlaying(animName))
		{
			yield return null;
		}
	}

	/// <summary>
	/// Polls every frame and ends on the first frame at which at least timeToWait seconds have
	/// passed.
	/// </summary>
	private IEnumerator Wait(float timeToWait)
	{
		float timeStamp = Time.time;
		while (true)
		{
			float elapsed = Time.time - timeStamp;
			if (elapsed >= timeToWait)
			{
				break;
			}
			yield return null;
		}
	}

	public IEnumerator RecieveDamage(DamageGroup damageGroup)
	{
		return OpenAttackPanel(damageGroup);
	}

	public IEnumerator SpellCastFailed(SpellCell srcCell, BattleCell destCell)
	{
		// Only shows an error message. The coroutine ends at once, so the controller has nothing
		// to wait for.
		GameManager.PopupMessages.ShowMessage(PopupMessageType.Error, GameEngine.Localization.GetTextForce("popup_message_spell_cast_failed"), 3f);
		yield break;
	}

	public void SpawnUnit(BattleCell cell)
	{
		ArmyCell armyCell = FindArmyCell(cell);
		// The add-units icon is hidden at once before the spawn animation, so it does not show
		// over the new unit.
		armyCell.gameObject.GetComponent<BattleCellState>().HideAddUntisIconInstant();
		FindArmyCell(cell).gameObject.PlayAnimation("Spawn");
	}
}

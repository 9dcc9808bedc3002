/*
 * Runs one two-player, turn-based battle on a grid of cells. Players register, then StartBattle
 * opens the first turn, and ProcessCmd turns each incoming operation into a Coroutine that
 * ProcessLogic steps until it finishes. Command handlers check state, turn and cells, then build
 * DamageGroup lists of per-cell damage from attacks, splash, counter-strikes, skills, spells and
 * buffs, and hand them to an IBattleCallback. EndOfTurn, NextTurn and PrepareNewTurn pass the turn
 * and run the start-of-turn energy, skills, buffs and automatic weapons. All random rolls come
 * from one seeded MathLib.Random, and LoadFrom copies the whole battle state, that generator
 * included, into another controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Game.Map;
using Heroes.Common.Game.QuestConditions.QuestMessages;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Heroes.Common.Tools;
using MathLib;
using Math = System.Math;
using log4net;

namespace Heroes.Common.Game.Battle
{
	public class BattleController
	{
		/// <summary>
		/// Shared log4net logger; LogEvent writes lines to it prefixed with the current move
		/// number.
		/// </summary>
		public static readonly ILog log = LogManager.GetLogger (typeof(BattleController));
		int _id;
		/// <summary>
		/// Moves from WAITING_FOR_PLAYERS to WORKING in StartBattle, then to FINISHED in
		/// CheckFinish. RegisterPlayer works only in the first state, and turn-based commands work
		/// only in WORKING.
		/// </summary>
		BattleControllerState _state;
		TurnController _turnController;
		/// <summary>
		/// Holds the two sides. FindPlayer looks only at indices 0 and 1, and StartBattle may
		/// reorder the list by PlayerId.
		/// </summary>
		List<PlayerLogic> _players = new List<PlayerLogic> (2);
		BattleGrid _grid;
		BattleLog _log;
		BattleType.BattleType _battleType;
		IBattleCallback _battleCallback;
		int _randomSeed;
		/// <summary>
		/// Created from the seed in Init or copied in LoadFrom, and null before either runs. Every
		/// damage roll, critical-strike roll, magic-shield roll and weapon AI decision draws from
		/// it, so the same seed and the same commands repeat the same outcome.
		/// </summary>
		MathLib.Random _random;
		/// <summary>
		/// The unit that took the first action this turn. ValidateAttackCmd rejects actions from
		/// any other cell until NextTurn or CheckFinish clears it.
		/// </summary>
		BattleCell _activeCell;
		bool _abilityUsed;
		/// <summary>
		/// True during the army setup phase that StartBattle may open. BattleCmdSetUnit is accepted
		/// only while it is set, and the action commands fail in ValidateArmyReady during that
		/// time.
		/// </summary>
		bool _needChooseArmy;
		/// <summary>
		/// Pending work for the current command or turn start. While it is non-null, ProcessCmd
		/// refuses a new command.
		/// </summary>
		Coroutine _coroutine;
		Time _startTime;
		Time _endTime;

		/// <summary>
		/// GetBattleResults hands out this same list instance, not a copy.
		/// </summary>
		public List<IQuestMessage> QuestMessages { get; private set; }

		public List<PlayerLogic> Players {
			get { return _players; }
		}

		public PlayerLogic PriorityPlayer {
			get { return _turnController.PriorityPlayer; }
		}

		public PlayerLogic ActivePlayer {
			// Null outside WORKING, so callers that dereference it must check State first, as
			// ValidateStateAndTurn does.
			get { return _state == BattleControllerState.WORKING ? _turnController.CurrentTurn : null; }
		}

		public BattleCell ActiveCell {
			get { return _activeCell; }
		}

		public bool AbilityUsed {
			get{ return _abilityUsed; }
		}

		public UnitSkill HoldTurnSkill {
			get{ return _turnController.HoldTurnSkill; }
		}

		public BattleControllerState State {
			get{ return _state; }
		}

		public BattleGrid Grid {
			get{ return _grid; }
		}

		public BattleLog Log {
			get{ return _log; }
		}

		public int FullTurnsCount {
			// CurrentTurnNumber only advances in NextTurn, so the turn in which the battle ended
			// is added here: a battle that finishes while the number is 4 reports 5.
			get { return _log.CurrentTurnNumber + (_state == BattleControllerState.FINISHED ? 1 : 0); }
		}

		public BattleType.BattleType BattleType {
			get{ return _battleType; }
		}

		public bool IsInProcessing {
			get { return _coroutine != null; }
		}

		public int RandomSeed {
			get { return _randomSeed; }
		}

		/// <summary>
		/// When set, DoRecieveDamage skips building and logging its damage text.
		/// </summary>
		public bool EnableMaximumPerformanceForAiComputation { get; set; }

		/// <summary>
		/// Set by ProcessAiBuffsEstimationCmd. While it is set, PrepareNewTurn runs only buff
		/// effects and EndOfTurn no longer keeps the turn on the active cell.
		/// </summary>
		public bool EnableBuffsEstimationForAi { get; private set; }

		public bool NeedChooseArmy {
			get { return _needChooseArmy; }
		}

		/// <summary>
		/// Queue of weapon commands. On the server side UseWeapons appends one entry per call, and
		/// on the client side UseWeapons waits for the oldest entry and removes it.
		/// </summary>
		public List<BattleCmdServerSideCmd> ServerSideGeneratedCmds { get; private set; }

		public bool IsServerSide { get; private set; }

		/// <summary>
		/// Starts in WAITING_FOR_PLAYERS with a ServerBattleCallback as the default callback, which
		/// SetCallback can replace.
		/// </summary>
		BattleController (int id)
		{
			_id = id;
			_state = BattleControllerState.WAITING_FOR_PLAYERS;
			_grid = new BattleGrid (this);
			_battleCallback = new ServerBattleCallback (this);
			_log = new BattleLog ();
			_turnController = new TurnController (this);
			ServerSideGeneratedCmds = new List<BattleCmdServerSideCmd> ();
			QuestMessages = new List<IQuestMessage> ();
		}

		/// <summary>
		/// Always uses id 0. Init must run before any roll is made, because _random is created
		/// there.
		/// </summary>
		public BattleController (bool serverSide) : this (0)
		{
			IsServerSide = serverSide;
		}

		/// <summary>
		/// Copies another controller's battle state into this one, reusing existing objects where
		/// it can. Players are synced and then rebound to this controller with FinishCloning. The
		/// active cell is looked up again by player id and cell id, so it points into this
		/// controller's own cells. The callback, the pending coroutine, the server-side command
		/// queue, quest messages and the side flag are not copied.
		/// </summary>
		public void LoadFrom (BattleController ctrl)
		{
			_id = ctrl._id;
			_state = ctrl._state;
			_needChooseArmy = ctrl._needChooseArmy;

			Tools.Tools.Sync (ref _players, ctrl._players,
				() => new PlayerLogic (),
				(PlayerLogic dest, PlayerLogic src) => dest.LoadFrom (src));

			for (int i = 0; i < _players.Count; i++) {
				_players [i].FinishCloning (this);
			}
			
			_turnController.LoadFrom (ctrl._turnController);
			_grid.LoadFrom (ctrl._grid);
			_log.LoadFrom (ctrl._log);
			_battleType = ctrl._battleType;
			_randomSeed = ctrl._randomSeed;
			// A controller that never ran Init has no generator yet. Creating one here lets it
			// take the source's state, so later rolls repeat the source's sequence.
			if (_random == null) {
				_random = new MathLib.Random ();
			}
			_random.LoadFrom (ctrl._random);
			if (ctrl._activeCell != null) {
				_activeCell = FindPlayer (ctrl._activeCell.PlayerLogic.Player.PlayerId).GetCell (ctrl._activeCell.CellId);
			} else {
				_activeCell = null;
			}
			_abilityUsed = ctrl._abilityUsed;
			_startTime = ctrl._startTime;
			_endTime = ctrl._endTime;
		}

		public void SetCallback (IBattleCallback observer)
		{
			_battleCallback = observer;
		}

		/// <summary>
		/// Must run before StartBattle, which asks the battle type whether setup is needed. It also
		/// creates the generator from the seed.
		/// </summary>
		public void Init (BattleType.BattleType battleType, int seed)
		{
			_battleType = battleType;
			_randomSeed = seed;
			_random = new MathLib.Random (seed);
		}

		/// <summary>
		/// Returns null once the battle has started. Otherwise it wraps the player and gives it
		/// empty loot storages wherever none were supplied.
		/// </summary>
		public PlayerLogic RegisterPlayer (BattlePlayer player)
		{
			if (_state != BattleControllerState.WAITING_FOR_PLAYERS) {
				return null;
			}
			PlayerLogic player_logic = new PlayerLogic (this, player);
			_players.Add (player_logic);
			if (player.GrabbableLoot == null) {
				player.GrabbableLoot = new ItemStorage ();
			}
			if (player.RewardLoot == null) {
				player.RewardLoot = new ItemStorage ();
			}

			return player_logic;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public PlayerLogic FindPlayer (long playerId)
		{
			if (_players.Count >= 1 && _players [0].Player.PlayerId == playerId) {
				return _players [0];
			}
			if (_players.Count >= 2 && _players [1].Player.PlayerId == playerId) {
				return _players [1];
			}
			return null;
		}

		/// <summary>
		/// Returns the first player that is not the given reference. It returns null when there is
		/// none, for example before a second player registers.
		/// </summary>
		PlayerLogic FindEnemy (PlayerLogic player)
		{
			PlayerLogic enemy = null;
			for (int i = 0; i < _players.Count; i++) {
				PlayerLogic x = _players [i];
				if (x != player) {
					enemy = x;
					break;
				}
			}
			return enemy;
		}

		/// <summary>
		/// The priority player wins if it is still alive. Otherwise the other player is reported,
		/// and this also happens when both sides are dead.
		/// </summary>
		public long GetWinnerPlayerId ()
		{
			PlayerLogic first = _turnController.PriorityPlayer;
			PlayerLogic second = FindEnemy (first);

			return first.IsAlive () ? first.Player.PlayerId : second.Player.PlayerId;
		}

		/// <summary>
		/// Reports the priority player as attacker and the other player as defender.
		/// </summary>
		public BattleResults GetBattleResults ()
		{
			PlayerLogic first = _turnController.PriorityPlayer;
			PlayerLogic second = FindEnemy (first);
			long winnerPlayerId = GetWinnerPlayerId ();

			// Grabbed loot starts as the attacker's LootGold paid in gold. Reward loot is the
			// defender's RewardLoot only when the attacker won, and otherwise empty.
			BattleResults res = new BattleResults () {
				WinnerPlayerId = winnerPlayerId,
				Attacker = new BattleResultsPlayer (first),
				Defender = new BattleResultsPlayer (second),
				GrabbedLoot = new ItemStorage (CurrencyItem.Gold, first.LootGold),
				RewardLoot = first.Player.PlayerId == winnerPlayerId
					? second.Player.RewardLoot
					: new ItemStorage (),
				BattleDuration = (_endTime - _startTime).Seconds,
				BattleTurnsCount = _log.CurrentTurnNumber,
				QuestMessages = QuestMessages,
			};

			// A winning attacker takes a copy of the defender's whole grabbable loot instead of
			// the gold-only default.
			if (first.Player.PlayerId == winnerPlayerId && second.Player.GrabbableLoot != null) {
				res.GrabbedLoot = second.Player.GrabbableLoot.Clone ();
			}

			return res;
		}

		/// <returns>finished</returns>
		public bool ProcessLogic ()
		{
			// Advances the pending coroutine one step and returns true when it finishes or when
			// nothing is pending. On a BattleLogicException it drops the coroutine before
			// rethrowing, so the next command can be accepted. Any other exception leaves the
			// coroutine in place.
			if (_coroutine != null) {
				try {
					_coroutine.Process ();
					if (_coroutine.IsFinished) {
						_coroutine = null;
						return true;
					}
					return false;
				} catch (BattleLogicException) {
					_coroutine = null;
					throw;
				}
			} else {
				return true;
			}
		}

		/// <summary>
		/// Only queues the command. The handler is an iterator, so its checks and effects run, and
		/// its BattleLogicExceptions surface, when ProcessLogic steps it.
		/// </summary>
		public void ProcessCmd (long playerId, IOperation op)
		{
			if (_coroutine != null) {
				throw new Exception ("previous cmd is not processed yet");
			}
			_coroutine = new Coroutine (ProcessCmdCoroutine (playerId, op));
		}

		/// <summary>
		/// Sets the buff-estimation flag and queues a run that closes the move and ends the turn,
		/// so the next turn start applies only buff effects. Unlike ProcessCmd, it does not check
		/// for a pending coroutine and simply replaces it.
		/// </summary>
		public void ProcessAiBuffsEstimationCmd ()
		{
			EnableBuffsEstimationForAi = true;
			_coroutine = new Coroutine (ProcessAiBuffsEstimation ());
		}

		void ValidateAttackCmd (BattleCell srcCell, BattleCell destCell)
		{
			// Once a unit has acted this turn, every later action must come from that same cell.
			if (_activeCell != null && _activeCell != srcCell) {
				throw new BattleLogicException ("can't change active unit after first action");
			}

			// Spell slots can be used only through BattleCmdSpellCast.
			if ((srcCell.Unit != null && srcCell.Unit.BalanceData.UnitType == UnitType.Spell) ||
				(destCell.Unit != null && destCell.Unit.BalanceData.UnitType == UnitType.Spell)) {
				throw new BattleLogicException ("battle cmd can't use spell slots");
			}
		}

		void ValidatePlayer (PlayerLogic playerLogic)
		{
			if (playerLogic == null) {
				throw new BattleLogicException ("invalid playerId");
			}
		}

		void ValidateBattleCell (PlayerLogic playerLogic, BattleCell battleCell)
		{
			if (battleCell == null) {
				throw new BattleLogicException ("invalid battle cell");
			}

			// Fortification slots may be addressed only by the user on the enemy side of a raid,
			// or in PvE by the player without priority. Everyone else is rejected.
			if (battleCell.SlotBalance.Type == ArmySlotType.Fortification) {
				RaidBattle raidBattle = _battleType as RaidBattle;
				if (raidBattle != null && raidBattle.EnemyRaidResponse.UserId == playerLogic.Player.PlayerId) {
					return;
				} else if ((_battleType is PveBattle) && playerLogic != _turnController.PriorityPlayer) {
					return;
				}
					
				throw new BattleLogicException ("fortification slot is not available");
			}
		}

		public void ValidateStateAndTurn (long playerId)
		{
			if (State != BattleControllerState.WORKING) {
				throw new BattleLogicException ("battle is not started yet");
			}
			// A playerId of zero or less skips the turn check, so such a command acts for
			// whichever player is active.
			if (playerId > 0 && ActivePlayer.Player.PlayerId != playerId) {
				throw new BattleLogicException ("trying to move out of turn");
			}
		}

		void ValidateArmyReady ()
		{
			if (_needChooseArmy) {
				throw new BattleLogicException ("army not ready");
			}
		}

		/// <summary>
		/// Dispatches one operation by its runtime type. Branches that change the battle increment
		/// CurrentMoveNumber before BeginOfCmd, so log lines written during the command carry the
		/// new move number. They call EndOfCmd after their effects.
		/// </summary>
		IEnumerator ProcessCmdCoroutine (long playerId, IOperation op)
		{
			// Network-state reports need no running battle, and an unknown player id is ignored
			// rather than rejected.
			if (op is BattleCmdNetworkState) {
				BattleCmdNetworkState cmdNetworkState = op as BattleCmdNetworkState;
				if (playerId > 0 && playerId != cmdNetworkState.PlayerId) {
					throw new BattleLogicException ("playerId mismatch in reporting loading progress");
				}
				PlayerLogic playerLogic = FindPlayer (cmdNetworkState.PlayerId);
				if (playerLogic != null) {
					playerLogic.PlayerNetworkState = cmdNetworkState;
				}
			} else if (op is BattleCmdPrimaryAction) {
				ValidateStateAndTurn (playerId);
				ValidateArmyReady ();
				BattleCmdPrimaryAction cmd = op as BattleCmdPrimaryAction;
				yield return ProcessPrimaryActionCmd (cmd);
			} else if (op is BattleCmdAbilityUsage) {
				ValidateStateAndTurn (playerId);
				ValidateArmyReady ();
				BattleCmdAbilityUsage cmd = op as BattleCmdAbilityUsage;
				yield return ProcessAbilityUsageCmd (cmd);
			} else if (op is BattleCmdSpellCast) {
				ValidateStateAndTurn (playerId);
				ValidateArmyReady ();
				BattleCmdSpellCast cmd = op as BattleCmdSpellCast;
				yield return ProcessSpellCastCmd (cmd);
			} else if (op is BattleCmdHoldTurn) {
				ValidateStateAndTurn (playerId);
				ValidateArmyReady ();
				// An AI-controlled player may hold even when the grid does not allow it.
				if (!_grid.CanHoldTurn () && ActivePlayer.PlayerNetworkState.PlayerState != BattleCmdNetworkState.State.Ai) {
					throw new BattleLogicException ("can't hold turn");
				}
				_log.CurrentMoveNumber++;
				_battleCallback.BeginOfCmd (op);
				ActivePlayer.TurnsToActivateHoldTurn = 3;
				// Each living unit-type cell gets HoldTurnSkill applied to itself. The turn then
				// passes through NextTurn directly, skipping EndOfTurn's check for further
				// actions.
				for (int i = 0; i < ActivePlayer.Cells.Length; ++i) {
					BattleCell cell = ActivePlayer.Cells [i];
					if (cell.Hp > 0 && cell.Unit.BalanceData.UnitType == UnitType.Unit) {
						ActivePlayer.ApplySkillToCell (cell, HoldTurnSkill, cell);
					}
				}
				yield return NextTurn ();
				_battleCallback.EndOfCmd (); 
			} else if (op is BattleCmdWithdrawBattle) {
				// Withdrawal is accepted in any state and out of turn.
				BattleCmdWithdrawBattle cmd = op as BattleCmdWithdrawBattle;
				if (playerId > 0 && playerId != cmd.PlayerId) {
					throw new BattleLogicException ("playerId mismatch in withdraw cmd");
				}
				PlayerLogic playerLogic = FindPlayer (cmd.PlayerId);
				if (playerLogic == null) {
					throw new BattleLogicException ("wrong PlayerId");
				}
				_log.CurrentMoveNumber++;
				_battleCallback.BeginOfCmd (op);
				// A withdrawal with no paid price counts as a disconnect. CheckFinish then wipes
				// out that player's units and weapons once the battle ends.
				if (cmd.PaidPrice == null || cmd.PaidPrice.IsZero ()) {
					playerLogic.State = GameState.WithdrawByDisconnect;
				} else {
					playerLogic.State = GameState.Withdraw;
				}
				_battleCallback.EndOfCmd ();
				CheckFinish ();
			} else if (op is BattleCmdUseDonatedUnit) {
				ValidateStateAndTurn (playerId);
				ValidateArmyReady ();
				BattleCmdUseDonatedUnit cmd = op as BattleCmdUseDonatedUnit;
				BattleCell destCell = ActivePlayer.GetCell (cmd.DestCell);
				_grid.ValidateUseDonatedUnit (destCell, cmd.Unit);
				_log.CurrentMoveNumber++;
				_battleCallback.BeginOfCmd (op);
				// CreateCell makes a fresh cell for the checked slot and the unit is placed in it
				// with count 1. A donated unit does not end the turn, so the player can still act
				// afterwards.
				destCell = ActivePlayer.CreateCell (destCell.CellId);
				destCell.SetUnitInCell (cmd.Unit, 1, true);
				ActivePlayer.OnDonatedUnitUsed (cmd.Unit);
				_battleCallback.SpawnUnit (destCell);
				_battleCallback.EndOfCmd ();
			} else if (op is BattleCmdSetUnit) {
				ValidateStateAndTurn (playerId);
				if (!_needChooseArmy) {
					throw new BattleLogicException ("can't set unit out of initial army setup phase");
				}
				BattleCmdSetUnit cmd = op as BattleCmdSetUnit;
				BattleCell destCell = ActivePlayer.GetCell (cmd.DestCell);
				_grid.ValidateSetUnitInCell (destCell, cmd.Unit);
				_log.CurrentMoveNumber++;
				_battleCallback.BeginOfCmd (op);
				destCell = ActivePlayer.CreateCell (destCell.CellId);
				destCell.SetUnitInCell (cmd.Unit, 1, true);
				// The placement is also recorded in the player's OriginalArmy, which StartBattle
				// reset when setup began.
				ActivePlayer.Player.OriginalArmy.SetCellData (destCell.CellId, new BuildQueueElem () { Item = cmd.Unit, Count = 1 });
				_battleCallback.SpawnUnit (destCell);
				// NextTurn decides whether the other player places next, the same player
				// continues, or setup ends.
				yield return NextTurn ();
				_battleCallback.EndOfCmd ();
			} else if (op is BattleCmdCheatBattle) {
				// Only state and turn are checked. Every enemy unit-type cell is set to 0 HP,
				// cells of other types are left alone, and CheckFinish runs afterwards.
				ValidateStateAndTurn (playerId);
				_log.CurrentMoveNumber++;
				_battleCallback.BeginOfCmd (op);
				PlayerLogic enemyLogic = FindEnemy (ActivePlayer);
				for (int i = 0; i < enemyLogic.Cells.Length; ++i) {
					BattleCell c = enemyLogic.Cells [i];
					if (c.Unit != null && c.Unit.BalanceData.UnitType == UnitType.Unit) {
						c.ChangeHp (-c.Hp);
					}
				}
				CheckFinish ();
				_battleCallback.EndOfCmd ();
			} else {
				throw new BattleLogicException ("battlecontroller: unknown battle cmd");
			}
		}

		/// <summary>
		/// Result of ComputeEnergyCost: the impact actually delivered and the energy it costs.
		/// </summary>
		struct EnergyCostResult
		{
			public decimal Impact;
			public decimal EnergyCost;
		}

		/// <summary>
		/// When a skill prices energy by impact, the impact is capped three ways: impact times
		/// efficiency, maxImpact, and what the remaining energy can pay after the base price and
		/// any changes already queued in the group. Example: base price 2, multiplier 0.5, energy
		/// 12, no queued change, impact 30, efficiency 1.0, maxImpact 20. The available energy of
		/// 10 allows 20, so impact is 20 and cost is 2 + 20 × 0.5 = 12. Otherwise only the base
		/// price is charged and the impact is not capped.
		/// </summary>
		EnergyCostResult ComputeEnergyCost (IBattleCell srcCell, UnitSkill skillToCast,
			decimal currentEnergyChange, decimal efficiency, decimal impact, decimal maxImpact)
		{
			EnergyCostResult res;
			if (skillToCast.EnergyPriceFromImpactMultiplier != 0) {
				decimal currentEnergy = Math.Max (0m, (srcCell.Energy - skillToCast.EnergyPriceBase) + currentEnergyChange);
				decimal ress = impact * efficiency;
				ress = Math.Min (ress, maxImpact);
				ress = Math.Min (ress, currentEnergy / skillToCast.EnergyPriceFromImpactMultiplier * efficiency);
				decimal energyImpact = ress * skillToCast.EnergyPriceFromImpactMultiplier / efficiency;
				res.EnergyCost = skillToCast.EnergyPriceBase + energyImpact;
				res.Impact = ress;
			} else {
				res.EnergyCost = skillToCast.EnergyPriceBase;
				res.Impact = impact * efficiency;
			}

			return res;
		}

		/// <summary>
		/// Adds one skill's effect on one target to the group and records its energy cost in
		/// SrcCellEnergyChange. For a living target, magic damage takes precedence over healing. A
		/// dead target that still holds a unit can be resurrected. Heals and resurrections are
		/// stored as negative damage. After this call the group always holds at least one entry,
		/// which ProcessApplySkillDamagGroup relies on.
		/// </summary>
		void AddApplySkillToDamageGroup (DamageGroup grp, IBattleCell srcCell, UnitSkill skillToCast,
			BattleCell destCell)
		{
			grp.SrcCell = srcCell;
			grp.SrcCellSkill = skillToCast;
			grp.CriticalStrike = false;
			grp.CounterStrike = false;

			DamageData mainDamageData = null;
			if (destCell.Hp > 0) {
				SkillEffect effect = skillToCast.GetSpecialModifier (SpecialModifer.MagicDamage);
				if (effect != null) {
					decimal damage = effect.ComputeImpact (srcCell, destCell);
					mainDamageData = AddDealDamageToDamageGroup (grp, srcCell, destCell, (int)damage);
				} else {
					effect = skillToCast.GetSpecialModifier (SpecialModifer.Heal);
					if (effect != null) {
						// Efficiency starts at 1.0 and grows with the hero's healing bonus, so a
						// bonus of 0.2 gives 1.2. The heal is capped by the HP the target is
						// missing.
						decimal efficiency = new decimal (10, 0, 0, false, 1);

						efficiency += srcCell.PlayerLogic.HeroAdvancedHealing;

						EnergyCostResult res = ComputeEnergyCost (srcCell, skillToCast, grp.SrcCellEnergyChange,
							efficiency, effect.ComputeImpact (srcCell, destCell), destCell.OriginalHp - destCell.Hp);

						// A heal that comes to nothing adds no entry and costs no energy.
						if (res.Impact > 0) {
							mainDamageData = AddDealDamageToDamageGroup (grp, srcCell, destCell, (int)res.Impact * -1);
							grp.SrcCellEnergyChange += (int)res.EnergyCost * -1;
						}
					}
				}
			} else if (destCell.Hp == 0 && destCell.Unit != null) {
				SkillEffect effect = skillToCast.GetSpecialModifier (SpecialModifer.Resurrection);
				if (effect != null) {
					// Resurrection is counted and its entry added even when the computed impact is
					// zero.
					srcCell.ResurrectUsedCount++;
					decimal efficiency = new decimal (10, 0, 0, false, 1);

					efficiency += srcCell.PlayerLogic.HeroAdvancedHealing;

					EnergyCostResult res = ComputeEnergyCost (srcCell, skillToCast, grp.SrcCellEnergyChange,
						efficiency, effect.ComputeImpact (srcCell, destCell), destCell.OriginalHp - destCell.Hp);

					mainDamageData = AddDealDamageToDamageGroup (grp, srcCell, destCell, (int)res.Impact * -1);
					mainDamageData.PlayRessurectAnim = true;

					grp.SrcCellEnergyChange += (int)res.EnergyCost * -1;
				}
			}

			// When the target is at 0 HP and the skill has the splash modifier, the target gets a
			// full attack roll. Its living near cells, diagonals included, get a share of the base
			// damage divided by the LengthD value of their offset. The method then returns early,
			// so these entries are not marked ApplyBuffs.
			if (destCell.Hp == 0) {
				SkillEffect effect = skillToCast.GetSpecialModifier (SpecialModifer.DragonslayerSplashAttack);
				if (effect != null) {
					BattleCell realSrc = (BattleCell)srcCell;
					decimal splashDamagePercent = effect.ComputeImpact (srcCell, destCell);
					List<int> cells = Balance.Balance.ArmySlotsBalance.GetNearCellsWithDiagonal (destCell.CellId);
					UnitStats stats = srcCell.CurrentStats;
					int unitBaseDamage = ComputeUnitBaseDamage (stats);
					bool criticalStrike = EvalCriticalStrike (realSrc, stats);
					grp.CriticalStrike = criticalStrike;
					if (cells != null) {
						int damage = ComputeDamage (realSrc, destCell, unitBaseDamage, criticalStrike);
						grp.DamageList.Add (new DamageData () {
							Damage = damage,
							DestCell = destCell,
							Order = 0,
						});
						for (int i = 0; i < cells.Count; i++) {
							int nearCellIndex = cells [i];
							BattleCell nearCell = destCell.PlayerLogic.GetCell (nearCellIndex);
							if (nearCell != null && nearCell.Hp > 0) {
								Vector2di delta = destCell.SlotBalance.Pos - nearCell.SlotBalance.Pos;
								decimal energyCost = delta.LengthD (new decimal (1, 0, 0, false, 2));
								int d = (int)(unitBaseDamage * splashDamagePercent / energyCost);
								damage = ComputeDamage (realSrc, nearCell, d, criticalStrike);
								grp.DamageList.Add (new DamageData () {
									Damage = damage,
									DestCell = nearCell,
									Order = (float)energyCost,
								});
							}
						}

						return;
					}
				}
			}

			// If nothing dealt damage, a silent entry is added so the skill's buffs still reach
			// the target.
			if (mainDamageData == null) {
				mainDamageData = new DamageData () {
					DestCell = destCell,
					PlayDamageAnim = false,
				};
				grp.DamageList.Add (mainDamageData);
			}
			mainDamageData.ApplyBuffs = true;
		}

		/// <summary>
		/// Spells, and groups whose first entry asks for a damage animation, go through
		/// DoRecieveDamage and the callback. Otherwise the absorber and the entries are applied
		/// directly, with no logging and no callback.
		/// </summary>
		IEnumerator ProcessApplySkillDamagGroup (DamageGroup grp, IBattleCell srcCell)
		{
			if (srcCell.Unit.BalanceData.UnitType == UnitType.Spell || (grp.DamageList [0].PlayDamageAnim)) {
				yield return DoRecieveDamage (grp);
			} else {
				if (grp.Absorber != null) {
					grp.Absorber.Apply (grp);
				}
				for (int i = 0; i < grp.DamageList.Count; ++i) {
					grp.DamageList [i].Apply (grp);
				}
			}
		}

		IEnumerator ApplySkill (IBattleCell srcCell, UnitSkill skillToCast, BattleCell destCell)
		{
			DamageGroup grp = new DamageGroup {
				DamageList = new List<DamageData> ()
			};
			AddApplySkillToDamageGroup (grp, srcCell, skillToCast, destCell);
			yield return ProcessApplySkillDamagGroup (grp, srcCell);
		}

		/// <summary>
		/// Closes the move for all players and ends the turn without any command, so the next turn
		/// start runs in buff-estimation mode.
		/// </summary>
		IEnumerator ProcessAiBuffsEstimation ()
		{
			_log.CurrentMoveNumber++;
			AfterCmd ();
			yield return EndOfTurn ();
		}

		/// <summary>
		/// The acting player is whoever holds the turn, and the target may be on either side. The
		/// source cell becomes the active cell before the attack, and EndOfTurn then decides
		/// whether it may act again.
		/// </summary>
		IEnumerator ProcessPrimaryActionCmd (BattleCmdPrimaryAction cmd)
		{
			PlayerLogic srcPlayerLogic = _turnController.CurrentTurn;
			PlayerLogic dstPlayerLogic = FindPlayer (cmd.DestPlayerId);
			ValidatePlayer (dstPlayerLogic);

			BattleCell srcCell = srcPlayerLogic.GetCell (cmd.SrcCell);
			BattleCell destCell = dstPlayerLogic.GetCell (cmd.DestCell);
			ValidateBattleCell (srcPlayerLogic, srcCell);
			ValidateBattleCell (dstPlayerLogic, destCell);
			ValidateAttackCmd (srcCell, destCell);

			if (!Grid.CanAttack (srcCell, destCell)) {
				throw new BattleLogicException ("can't process primary action");
			}

			_log.CurrentMoveNumber++;
			_battleCallback.BeginOfCmd (cmd);
			ActivateCell (srcCell);
			yield return ProcessAttack (srcCell, destCell);
			yield return EndOfTurn ();
			_battleCallback.EndOfCmd ();
		}

		/// <summary>
		/// The ability index comes from the command, and a bad index surfaces as a
		/// BattleLogicException.
		/// </summary>
		IEnumerator ProcessAbilityUsageCmd (BattleCmdAbilityUsage cmd)
		{
			PlayerLogic srcPlayerLogic = _turnController.CurrentTurn;
			PlayerLogic dstPlayerLogic = FindPlayer (cmd.DestPlayerId);
			ValidatePlayer (dstPlayerLogic);

			BattleCell srcCell = srcPlayerLogic.GetCell (cmd.SrcCell);
			BattleCell destCell = dstPlayerLogic.GetCell (cmd.DestCell);
			ValidateBattleCell (srcPlayerLogic, srcCell);
			ValidateBattleCell (dstPlayerLogic, destCell);
			ValidateAttackCmd (srcCell, destCell);

			UnitSkill skillToCast;
			try {
				skillToCast = srcCell.Unit.BalanceData.Skills [cmd.AbilityId];
			} catch (Exception ex) {
				throw new BattleLogicException ("abilityId is wrong", ex);
			}
			if (!Grid.CanUseUnitSkill (srcCell, destCell, skillToCast)) {
				throw new BattleLogicException ("can't use skill");
			}

			_log.CurrentMoveNumber++;
			_battleCallback.BeginOfCmd (cmd);

			ActivateCell (srcCell);
			srcCell.BeginOfMove (destCell);
			_abilityUsed = true;

			yield return ApplySkill (srcCell, skillToCast, destCell);

			srcCell.EndOfMove ();
			// AfterCmd runs here, after the skill has been fully applied, and not inside
			// ApplySkill.
			AfterCmd ();
			yield return EndOfTurn ();
			_battleCallback.EndOfCmd ();
		}

		/// <summary>
		/// A cast needs at least as many SpellPoints as the spell unit's Size, and only the spell's
		/// first skill is cast. A spell with no skills still reaches CanCastSpell, with a null
		/// skill. Casting does not end the turn; only CheckFinish runs afterwards.
		/// </summary>
		IEnumerator ProcessSpellCastCmd (BattleCmdSpellCast cmd)
		{
			PlayerLogic srcPlayerLogic = _turnController.CurrentTurn;
			PlayerLogic dstPlayerLogic = FindPlayer (cmd.DestPlayerId);
			ValidatePlayer (dstPlayerLogic);

			SpellCell srcCell = srcPlayerLogic.GetSpellCell (cmd.Spell);
			if (srcCell == null) {
				throw new BattleLogicException ("wrong Spell");
			}
			BattleCell destCell = dstPlayerLogic.GetCell (cmd.DestCell);
			ValidateBattleCell (dstPlayerLogic, destCell);

			if (srcCell.Unit.BalanceData.UnitType != UnitType.Spell) {
				throw new BattleLogicException ("UnitType must be Spell");
			}

			if (srcPlayerLogic.SpellPoints < srcCell.Unit.BalanceData.Size) {
				throw new BattleLogicException ("not enough spell points");
			}

			UnitSkill skill = null;
			if (srcCell.Unit.BalanceData.Skills.Length > 0) {
				skill = srcCell.Unit.BalanceData.Skills [0];
			}
			if (!Grid.CanCastSpell (srcCell, destCell, skill)) {
				throw new BattleLogicException ("skill cast failed");
			}

			_log.CurrentMoveNumber++;
			_battleCallback.BeginOfCmd (cmd);
			bool magicShieldApplies = false;
			// The target's MagicShield buffs give a probability that is rolled once. On success
			// the skill is skipped and the target's owner gains SpellPoints equal to the spell's
			// Size.
			decimal magicShieldProb = destCell.ComputeBuffsImpact (srcCell, SpecialModifer.MagicShield, FuncType.Multiply).Impact;
			if (_random.EvalProb (magicShieldProb)) {
				magicShieldApplies = true;
			}
			if (!magicShieldApplies) {
				if (skill != null) {
					yield return ApplySkill (srcCell, skill, destCell);
				}
			} else {
				destCell.PlayerLogic.SpellPoints += srcCell.Unit.BalanceData.Size;
				yield return _battleCallback.SpellCastFailed (srcCell, destCell);
			}
			// OnSpellCasted and the automatic weapons run whether or not the shield blocked the
			// spell.
			srcCell.PlayerLogic.OnSpellCasted (srcCell.Unit);
			yield return UseWeapons ();
			AfterCmd ();
			CheckFinish ();
			_battleCallback.EndOfCmd ();
		}

		/// <summary>
		/// Resolves one attack in a fixed order: damage is rolled first, then defenders' preventive
		/// strikes, the main damage, fire-shield damage, the counter-strike, a second strike and
		/// on-attack skills. If the attacker dies to a preventive strike, the method stops before
		/// its damage is applied and before EndOfMove and AfterCmd run.
		/// </summary>
		IEnumerator ProcessAttack (BattleCell srcCell, BattleCell destCell)
		{
			srcCell.BeginOfMove (destCell);

			List<BattleCell> attackedCells = new List<BattleCell> ();

			DamageGroup damageGroup = MakeBaseAttack (srcCell, destCell, attackedCells);
			// An attack that produced no entries skips the preventive strikes and damage but still
			// goes through the later steps.
			if (damageGroup.DamageList.Count > 0) {
				BattleCell dragonslayerAttackingCell = null;
				// Looks for a hit cell that is not blinded and has an applicable
				// DragonslayerPreventiveStrike. A later hit cell can replace an earlier find, and
				// the scan stops as soon as the main target qualifies.
				for (int i = 0; i < damageGroup.DamageList.Count; ++i) {
					DamageData data = damageGroup.DamageList [i];
					if (!data.DestCell.HasBuff (SpecialModifer.Blind)) {
						for (int j = 0; j < data.DestCell.Unit.BalanceData.Skills.Length; ++j) {
							SkillEffect effect = 
								data.DestCell.Unit.BalanceData.Skills [j].GetSpecialModifier (SpecialModifer.DragonslayerPreventiveStrike);
							if (effect != null && effect.CanBeApplied (srcCell)) {
								dragonslayerAttackingCell = data.DestCell;
								break;
							}
						}
						if (dragonslayerAttackingCell == destCell) {
							break;
						}
					}
				}
				if (dragonslayerAttackingCell != null) {
					yield return MakeSimpleCounterStrike (dragonslayerAttackingCell, srcCell);
				}
				if (srcCell.Hp <= 0) {
					yield break;
				}
				// Melee and flying attackers without CounterstrikeProtection can also be struck
				// first by a main target that is not blinded and has an applicable
				// PikemanPreventiveStrike.
				if (!srcCell.HasBuff (SpecialModifer.CounterstrikeProtection)) {
					if (srcCell.Unit.BalanceData.AttackType == AttackType.Melee
						|| srcCell.Unit.BalanceData.AttackType == AttackType.Flying) {
						dragonslayerAttackingCell = null;
						if (dragonslayerAttackingCell != destCell) {
							if (!destCell.HasBuff (SpecialModifer.Blind)) {
								for (int j = 0; j < destCell.Unit.BalanceData.Skills.Length; ++j) {
									SkillEffect effect = 
										destCell.Unit.BalanceData.Skills [j].GetSpecialModifier (SpecialModifer.PikemanPreventiveStrike);
									if (effect != null && effect.CanBeApplied (srcCell)) {
										dragonslayerAttackingCell = destCell;
										break;
									}
								}
							}
						}
						if (dragonslayerAttackingCell != null) {
							yield return MakeSimpleCounterStrike (dragonslayerAttackingCell, srcCell);
						}
						if (srcCell.Hp <= 0) {
							yield break;
						}
					}
				}

				// The rolled damage, including splash and absorbed parts, is applied only here,
				// after the preventive strikes.
				yield return DoRecieveDamage (damageGroup);
			}
			// A melee or flying attack on a target that survives takes back the target's summed
			// FireShield impact as damage.
			if (srcCell.Unit.BalanceData.AttackType == AttackType.Melee
				|| srcCell.Unit.BalanceData.AttackType == AttackType.Flying) {
				if (destCell.Hp > 0 && srcCell.Hp > 0) {
					BattleCell.BuffImpact impact = destCell.ComputeBuffsImpact (srcCell, SpecialModifer.FireShield, FuncType.Sum);
					if (impact.Impact > 0) {
						yield return DealBuffDamage (destCell, srcCell, impact);
					}
				}
			}

			if (!srcCell.HasBuff (SpecialModifer.CounterstrikeProtection)) {
				if (srcCell.Unit.BalanceData.AttackType == AttackType.Melee
					|| srcCell.Unit.BalanceData.AttackType == AttackType.Flying) {
					// A counter-strike needs both sides alive and needs the target to have
					// AttackAmount left, not to be a Big slot unit, and to have a non-zero
					// CounterStrikeAmount. Afterwards the target may lose its blind effect.
					if (srcCell.Hp > 0 && destCell.Hp > 0 && destCell.AttackAmount > 0 && destCell.Unit.BalanceData.SlotType != ArmySlotType.Big
						&& destCell.CurrentStats.CounterStrikeAmount > 0) {
						yield return MakeSimpleCounterStrike (destCell, srcCell);
						destCell.TryRemoveBlindEffect ();
					}
				}
			}

			// A double strike rolls fresh damage and a fresh critical against the main target
			// only.
			if (srcCell.Unit.BalanceData.DoubleStrike) {
				if (srcCell.Hp > 0 && destCell.Hp > 0) {
					UnitStats stats = srcCell.CurrentStats;
					int unitBaseDamage = ComputeUnitBaseDamage (stats);
					bool criticalStrike = EvalCriticalStrike (srcCell, stats);
					int damage = ComputeDamage (srcCell, destCell, unitBaseDamage, criticalStrike);
					yield return DealDamage (srcCell, destCell, damage, criticalStrike);
				}
			}

			// Skills aimed at the attacked enemy are applied to every cell the base attack
			// reached, when the main target's unit type and attack type pass the skill's filters.
			// A splash attack that hit three cells applies each such skill three times.
			for (int i = 0; i < srcCell.Unit.BalanceData.Skills.Length; ++i) {
				UnitSkill skill = srcCell.Unit.BalanceData.Skills [i];
				if (skill.Targets == Targets.AttackedEnemy &&
				    (skill.UnitTypeCastFilter & destCell.Unit.BalanceData.UnitType) != 0 &&
				    (skill.AttackTypeCastFilter & destCell.Unit.BalanceData.AttackType) != 0) {
					for (int j = 0; j < attackedCells.Count; j++) {
						BattleCell attackedCell = attackedCells [j];
						yield return ApplySkill (srcCell, skill, attackedCell);
					}
				}
			}

			srcCell.EndOfMove ();

			AfterCmd ();
		}

		/// <summary>
		/// No random number is drawn when the unit has no critical multiplier or critical strikes
		/// are disabled, so those cases do not shift later rolls. The chance is the unit's
		/// probability plus the hero bonus, so 0.1 + 0.05 gives 0.15.
		/// </summary>
		bool EvalCriticalStrike (BattleCell srcCell, UnitStats stats)
		{
			if (stats.CriticalStrikeAmount == 0) {
				return false;
			}
			if (srcCell.PlayerLogic.IsCriticalStrikeDisabled) {
				return false;
			}
			decimal prob = stats.CriticalStrikeProbability;
			bool res = false;

			prob += srcCell.PlayerLogic.HeroCriticalStrikeProbability;
			if (_random.EvalProb (prob)) {
				res = true;
			}

			return res;
		}

		/// <summary>
		/// Lets absorbers take part of the main target's entry only, and records every hit cell in
		/// attackedCells. If the absorbing cell was itself hit by splash, its own entry is removed
		/// and that damage is added to the absorber entry, so it is applied once.
		/// </summary>
		void AbsobrbSplashDamage (DamageGroup damageGroup, BattleCell srcCell, BattleCell destCell, List<BattleCell> attackedCells)
		{
			if (damageGroup.DamageList.Count > 0) {
				for (int i = 0; i < damageGroup.DamageList.Count; ++i) {
					DamageData data = damageGroup.DamageList [i];
					if (data.DestCell == destCell) {
						AbsorbDamage (damageGroup, data, srcCell);
					}
					attackedCells.Add (data.DestCell);
				}

				if (damageGroup.Absorber != null) {
					for (int i = 0; i < damageGroup.DamageList.Count; ++i) {
						DamageData data = damageGroup.DamageList [i];
						if (data.DestCell == damageGroup.Absorber.DestCell) {
							damageGroup.DamageList.Remove (data);
							damageGroup.Absorber.Damage += data.Damage;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Rolls base damage and builds the group for one attack. The pattern is chosen in this
		/// order: the SpringaldAttack row attack, then the unit's splash type, else a single hit on
		/// the target. A PeasantAttack modifier first adds a fresh base roll for each living cell
		/// on the attacker's side with the same unit Type, the attacker included. One critical roll
		/// is shared by all entries.
		/// </summary>
		DamageGroup MakeBaseAttack (BattleCell srcCell, BattleCell destCell, List<BattleCell> attackedCells)
		{
			UnitStats stats = srcCell.CurrentStats;
			int unitBaseDamage = ComputeUnitBaseDamage (stats);

			if (srcCell.Unit.BalanceData.AttackType == AttackType.Ranged &&
			    srcCell.Unit.BalanceData.UnitType == UnitType.Unit) {
				bool ignoreStretchPenalty = false;
				//invisible case
				for (int i = destCell.SlotBalance.Y - 1; i >= 0; i--) {
					BattleCell c = destCell.PlayerLogic.GetCell (new Vector2di (destCell.SlotBalance.X, i));
					if (c.Hp > 0 && !c.Invisible) {
						ignoreStretchPenalty = true;
						break;
					}
				}
			}

			bool lichAttack = false;
			bool werelichAttack = false;
			for (int j = 0; j < srcCell.Unit.BalanceData.Skills.Length; ++j) {
				UnitSkill skillSrc = srcCell.Unit.BalanceData.Skills [j];
				if (skillSrc.HasSpecialModifier (SpecialModifer.PeasantAttack)) {
					lichAttack = true;
					break;
				} else if (skillSrc.HasSpecialModifier (SpecialModifer.SpringaldAttack)) {
					werelichAttack = true;
					break;
				}
			}

			if (lichAttack) {
				for (int i = 0; i < srcCell.PlayerLogic.Cells.Length; ++i) {
					BattleCell cell = srcCell.PlayerLogic.Cells [i];
					if (cell.Hp > 0 && cell.Unit.BalanceData.Type == srcCell.Unit.BalanceData.Type) {
						unitBaseDamage += ComputeUnitBaseDamage (cell.CurrentStats);
					}
				}
			}

			bool criticalStrike = EvalCriticalStrike (srcCell, stats);

			DamageGroup damageGroup = null;

			if (werelichAttack) {
				// Row attack: each living, visible cell in the target's row, x from 0 to 4, gets a
				// fifth of a base roll. The roll is repeated for every cell after the first, and a
				// roll of 25 gives 5 before modifiers. Entries get Order 0, 1, 2 and so on.
				int cellHeight = 5;
				List<BattleCell> cells = new List<BattleCell> ();
				for (int i = 0; i < cellHeight; ++i) {
					BattleCell c = destCell.PlayerLogic.GetCell (new Vector2di (i, destCell.SlotBalance.Y));
					if (c.Hp > 0 && !c.Invisible) {
						cells.Add (c);
					}
				}
				damageGroup = new DamageGroup {
					DamageList = new List<DamageData> (),
					SrcCell = srcCell,
					CriticalStrike = criticalStrike,
				};
				float order = 0;
				for (int i = 0; i < cells.Count; i++) {
					if (i > 0) {
						unitBaseDamage = ComputeUnitBaseDamage (stats);
					}
					int splashDamage = unitBaseDamage / cellHeight;
					BattleCell cell = cells [i];
					int damage = ComputeDamage (srcCell, cell, splashDamage, criticalStrike);
					damageGroup.DamageList.Add (new DamageData () {
						Damage = damage,
						DestCell = cell,
						Order = order,
					});
					order += 1;
				}
				AbsobrbSplashDamage (damageGroup, srcCell, destCell, attackedCells);
			} else if (srcCell.Unit.BalanceData.SplashDamageAmount > 0) {
				List<int> damageCells = null;
				// Mortar style uses the GetNearCells list and dragon style the list with
				// diagonals. Arbalester style uses only the cell one row further (y + 1), if it
				// exists.
				if (srcCell.Unit.BalanceData.SplashDamageType == SplashDamageType.MortarStyle) {
					damageCells = Balance.Balance.ArmySlotsBalance.GetNearCells (destCell.CellId);
				} else if (srcCell.Unit.BalanceData.SplashDamageType == SplashDamageType.DragonStyle) {
					damageCells = Balance.Balance.ArmySlotsBalance.GetNearCellsWithDiagonal (destCell.CellId);
				} else if (srcCell.Unit.BalanceData.SplashDamageType == SplashDamageType.ArbalesterStyle) {
					damageCells = new List<int> ();
					ArmySlotsBalance.Data data =
						Balance.Balance.ArmySlotsBalance.GetData (destCell.SlotBalance.Pos + new Vector2di (0, 1));
					if (data != null) {
						damageCells.Add (data.Id);
					}

				}

				damageGroup = new DamageGroup {
					DamageList = new List<DamageData> (),
					SrcCell = srcCell,
					CriticalStrike = criticalStrike,
				};
				// The target takes the full roll. Each living, visible listed cell takes roll ×
				// SplashDamageAmount divided by the LengthD value of its offset, so 20 × 0.5 / 1 =
				// 10 for a value of 1. That value also becomes the entry's Order.
				if (damageCells != null) {
					int damage = ComputeDamage (srcCell, destCell, unitBaseDamage, criticalStrike);
					damageGroup.DamageList.Add (new DamageData () {
						Damage = damage,
						DestCell = destCell,
						Order = 0,
					});
					decimal splashDamagePercent = srcCell.Unit.BalanceData.SplashDamageAmount;
					for (int i = 0; i < damageCells.Count; i++) {
						int nearCellIndex = damageCells [i];
						BattleCell nearCell = destCell.PlayerLogic.GetCell (nearCellIndex);
						if (nearCell != null && nearCell.Hp > 0 && !nearCell.Invisible) {
							Vector2di delta = destCell.SlotBalance.Pos - nearCell.SlotBalance.Pos;
							decimal energyCost = delta.LengthD (new decimal (1, 0, 0, false, 2));
							int d = (int)(unitBaseDamage * splashDamagePercent / energyCost);
							damage = ComputeDamage (srcCell, nearCell, d, criticalStrike);
							damageGroup.DamageList.Add (new DamageData () {
								Damage = damage,
								DestCell = nearCell,
								Order = (float)energyCost,
							});
						}
					}
				} else if (srcCell.Unit.BalanceData.SplashDamageType == SplashDamageType.KnightStyle) {
					// Knight style has no neighbour list. It walks the 2×2 block that starts at
					// the target, or at row index 1 of that column when the target is at row index
					// 2, in the order (0,0), (0,1), (1,1), (1,0). The first cell hit takes the
					// full roll and later ones take roll × SplashDamageAmount. A hit cell with an
					// applicable BlockKnightSplash stops the walk, and a fortification target gets
					// only the (0,0) step.
					int order = 0;
					decimal splashDamagePercent = srcCell.Unit.BalanceData.SplashDamageAmount;
					BattleCell startCell = destCell;
					if (destCell.SlotBalance.Pos.y == 2) {
						//change value if destCell is in the row 3 
						startCell = destCell.PlayerLogic.GetCell (new Vector2di (destCell.SlotBalance.X, 1));
					}
					bool preventAddDamage = false;
					Action<Vector2di> actionAddSplashDamage = delegate(Vector2di delta) {
						if (preventAddDamage) {
							return;
						}
						BattleCell nearCell = startCell.PlayerLogic.GetCell (startCell.SlotBalance.Pos + delta);
						if (nearCell != null && nearCell.Hp > 0 && !nearCell.Invisible) {
							int d = unitBaseDamage;
							if (order > 0) {
								d = (int)(unitBaseDamage * splashDamagePercent);
							}
							int damage = ComputeDamage (srcCell, nearCell, d, criticalStrike);
							damageGroup.DamageList.Add (new DamageData () {
								Damage = damage,
								DestCell = nearCell,
								Order = order,
							});
							++order;

							for (int j = 0; j < nearCell.Unit.BalanceData.Skills.Length; ++j) {
								SkillEffect effect = 
									nearCell.Unit.BalanceData.Skills [j].GetSpecialModifier (SpecialModifer.BlockKnightSplash);
								if (effect != null && effect.CanBeApplied (srcCell)) {
									preventAddDamage = true;
									return;
								}
							}
						}
					};
					if (destCell.Unit.BalanceData.UnitType != UnitType.Fortification) {
						actionAddSplashDamage (new Vector2di (0, 0));
						actionAddSplashDamage (new Vector2di (0, 1));
						actionAddSplashDamage (new Vector2di (1, 1));
						actionAddSplashDamage (new Vector2di (1, 0));
					} else {
						actionAddSplashDamage (new Vector2di (0, 0));
					}
				}

				AbsobrbSplashDamage (damageGroup, srcCell, destCell, attackedCells);
			} else {
				// Plain single-target attack; the absorber check happens inside
				// CreateDealDamageGroup.
				int damage = ComputeDamage (srcCell, destCell, unitBaseDamage, criticalStrike);
				attackedCells.Add (destCell);
				damageGroup = CreateDealDamageGroup (srcCell, destCell, damage, criticalStrike);
			}
			return damageGroup;
		}

		/// <summary>
		/// The striker's fresh roll and critical are scaled by its CounterStrikeAmount and, unless
		/// ignoreBlind is set, by the first Blind buff found on the struck cell. For example, 20 ×
		/// 0.5 = 10, and a blind impact of 0.5 leaves 5. The group is marked as a counter-strike.
		/// </summary>
		IEnumerator MakeSimpleCounterStrike (BattleCell srcCell, BattleCell destCell, bool ignoreBlind = false)
		{
			UnitStats stats = srcCell.CurrentStats;
			int unitBaseDamage = ComputeUnitBaseDamage (stats);
			bool criticalStrike = EvalCriticalStrike (srcCell, stats);
			int damage = ComputeDamage (srcCell, destCell, unitBaseDamage, criticalStrike);
			damage = (int)(damage * stats.CounterStrikeAmount);
			if (!ignoreBlind) {
				decimal percent = 1;
				for (int i = 0; i < destCell.Buffs.Count; ++i) {
					SkillEffect e = destCell.Buffs [i].Skill.GetSpecialModifier (SpecialModifer.Blind);
					if (e != null) {
						percent = e.ComputeImpact (destCell, srcCell);
						break;
					}
				}
				damage = (int)(damage * percent);
			}
			yield return DealDamage (srcCell, destCell, damage, criticalStrike, true);
		}

		public void LogEvent (string str)
		{
			string eventstr = String.Format ("#{0} {1}", _log.CurrentMoveNumber, str);
			log.Info (eventstr);
		}

		/// <summary>
		/// Builds readable cell names and logs the absorber and each entry, unless maximum
		/// performance is enabled. It then hands the group to the callback's RecieveDamage and
		/// yields what that returns.
		/// </summary>
		IEnumerator DoRecieveDamage (DamageGroup damageGroup)
		{
			Func<IBattleCell,string> getCellInfo = null;
			string info = null;
			if (!EnableMaximumPerformanceForAiComputation) {
				getCellInfo = delegate (IBattleCell cell) {
					BattleCell battleCell = cell as BattleCell;
					if (battleCell != null) {
						string unitEdid = battleCell.Unit != null ? battleCell.Unit.Edid : "";
						return String.Format ("{0}({1})", battleCell.CellId.ToString(), unitEdid);
					}
					SpellCell spellCell = cell as SpellCell;
					if (spellCell != null) {
						return spellCell.Unit.Edid;
					}
					return "";
				};

				info = getCellInfo(damageGroup.SrcCell);
			}
			if (damageGroup.Absorber != null && !EnableMaximumPerformanceForAiComputation) {
				LogEvent (
					String.Format ("Recieve damage: {0}->{1}, {2}->{3}, {4}",
						damageGroup.SrcCell.PlayerLogic.Player.PlayerId,
						damageGroup.Absorber.DestCell.PlayerLogic.Player.PlayerId,
						info, getCellInfo(damageGroup.Absorber.DestCell),
						damageGroup.Absorber.Damage));
			}
			for (int i = 0; i < damageGroup.DamageList.Count; ++i) {
				DamageData damageData = damageGroup.DamageList [i];
				if (!EnableMaximumPerformanceForAiComputation) {
					LogEvent (
						String.Format ("Recieve damage: {0}->{1}, {2}->{3}, {4}",
							damageGroup.SrcCell.PlayerLogic.Player.PlayerId,
							damageData.DestCell.PlayerLogic.Player.PlayerId,
							info, getCellInfo(damageData.DestCell),
							damageData.Damage));
				}
			}
			yield return _battleCallback.RecieveDamage (damageGroup);
		}

		/// <summary>
		/// Diverts part of a positive hit to the first living GetNearCells neighbour of the target
		/// whose aura gives a positive amount: damage × DamageAbsorberAuraPercent, capped at
		/// DamageAbsorberAuraMaxDamage. For example, 40 × 0.25 = 10, capped at 8, leaves 32 on the
		/// target. Spell sources, sources with IgnoreDamageAbsorber, fortification targets, buff
		/// damage and groups that already have an absorber are skipped, so a group has at most one
		/// absorber.
		/// </summary>
		void AbsorbDamage (DamageGroup damageGroup, DamageData damageData, IBattleCell srcCell)
		{
			BattleCell realSrc = srcCell as BattleCell;
			if (realSrc != null
                && !realSrc.HasBuff(SpecialModifer.IgnoreDamageAbsorber)
			    && damageData.Damage > 0 && damageData.DestCell.Unit.BalanceData.UnitType != UnitType.Fortification
			    && damageGroup.Absorber == null && damageGroup.BuffCasterCell == null) {

				PlayerLogic pl = damageData.DestCell.PlayerLogic;
				List<int> cells = Balance.Balance.ArmySlotsBalance.GetNearCells (damageData.DestCell.CellId);
				for (int i = 0; i < cells.Count; ++i) {
					int id = cells [i];
					BattleCell nearCell = pl.GetCell (id);
					if (nearCell.Hp > 0) {
						int absorbDamage = (int)(damageData.Damage * nearCell.Unit.BalanceData.DamageAbsorberAuraPercent);
						absorbDamage = Math.Min (absorbDamage, nearCell.Unit.BalanceData.DamageAbsorberAuraMaxDamage);
						if (absorbDamage > 0) {
							damageData.Damage -= absorbDamage;
							damageGroup.Absorber = new DamageData () {
								DestCell = nearCell,
								Damage = absorbDamage,
							};
							break;
						}
					}
				}
			}
		}


		/// <summary>
		/// Every direct entry goes through AbsorbDamage as soon as it is added.
		/// </summary>
		DamageData AddDealDamageToDamageGroup (DamageGroup damageGroup, IBattleCell srcCell, BattleCell destCell, int damage)
		{
			DamageData data = new DamageData () {DestCell = destCell, Damage = damage};
			damageGroup.DamageList.Add (data);

			AbsorbDamage (damageGroup, data, srcCell);

			return data;
		}

		DamageGroup CreateDealDamageGroup (IBattleCell srcCell, BattleCell destCell, int damage, bool critical = false, bool counterstrike = false)
		{
			DamageGroup grp = new DamageGroup ();
			grp.DamageList = new List<DamageData> ();
			grp.SrcCell = srcCell;
			grp.CriticalStrike = critical;
			grp.CounterStrike = counterstrike;

			AddDealDamageToDamageGroup (grp, srcCell, destCell, damage);

			return grp;
		}

		/// <summary>
		/// BuffCasterCell is set before the entry is added, which makes AbsorbDamage leave buff
		/// damage alone.
		/// </summary>
		IEnumerator DealBuffDamage (IBattleCell srcCell, BattleCell destCell, BattleCell.BuffImpact damage)
		{
			DamageGroup grp = new DamageGroup ();
			grp.DamageList = new List<DamageData> ();
			grp.SrcCell = srcCell;
			grp.CriticalStrike = false;
			grp.CounterStrike = false;
			grp.BuffCasterCell = damage.CasterCell;
			grp.BuffCasterSkill = damage.CasterCellSkill;

			AddDealDamageToDamageGroup (grp, srcCell, destCell, (int)damage.Impact);
			
			yield return DoRecieveDamage (grp);
		}

		IEnumerator DealDamage (IBattleCell srcCell, BattleCell destCell, int damage, bool critical = false, bool counterstrike = false)
		{
			DamageGroup grp = CreateDealDamageGroup (srcCell, destCell, damage, critical, counterstrike);
			yield return DoRecieveDamage (grp);
		}

		/// <summary>
		/// Rolls with DamageMax + 1 passed as the upper bound.
		/// </summary>
		int ComputeUnitBaseDamage (UnitStats stats)
		{
			return _random.Next (stats.DamageMin, stats.DamageMax + 1);
		}

		/// <summary>
		/// Applies modifiers to a rolled value in this order: × (1.0 + hero attack), × critical
		/// multiplier, plus the DamageBoost sum share, minus the Shield product share, minus the
		/// hero defence share, then truncation. Example: 10 with hero attack 0.2 gives 12, critical
		/// 2 gives 24, boost 0.5 gives 36, shield 0.25 gives 27, and defence 0.1 gives 24.3,
		/// returned as 24.
		/// </summary>
		int ComputeDamage (BattleCell srcCell, BattleCell destCell, int unitDamage, bool critical)
		{
			UnitStats stats = srcCell.CurrentStats;
			decimal damageminmax = unitDamage * (new decimal (10, 0, 0, false, 1) + srcCell.HeroAttackModifier);
			if (critical) {
				damageminmax *= stats.CriticalStrikeAmount;
			}
			BattleCell.BuffImpact srcBuffImpact =
				srcCell.ComputeBuffsImpact (destCell, SpecialModifer.DamageBoost, FuncType.Sum);
			BattleCell.BuffImpact destBuffImpact =
				destCell.ComputeBuffsImpact (srcCell, SpecialModifer.Shield, FuncType.Multiply);
			damageminmax += damageminmax * srcBuffImpact.Impact;
			damageminmax -= damageminmax * destBuffImpact.Impact;
			damageminmax -= damageminmax * destCell.HeroDefenceModifier;

			return (int)damageminmax; 
		}

		/// <summary>
		/// Requires Init first. Opens the battle and queues the first turn start, which must be
		/// driven through ProcessLogic before ProcessCmd accepts a command.
		/// </summary>
		public void StartBattle (long firstTurnPlayerId)
		{
			_state = BattleControllerState.WORKING;

			// Battle types that need setup clear every cell and the original army, so players
			// place units with BattleCmdSetUnit.
			if (_battleType.ShouldSetupArmy ()) {
				_needChooseArmy = true;
				for (int k = 0; k < _players.Count; ++k) {
					PlayerLogic pl = _players [k];
					for (int i = 0; i < pl.Cells.Length; ++i) {
						pl.Cells [i].SetUnitInCell (null, 0, false);	// erase all default cells 
					}
					pl.Player.OriginalArmy = new ArmySquad ();
				}
			} else {
				_needChooseArmy = false;
			}

			PlayerLogic firstPlayer = FindPlayer (firstTurnPlayerId);
			// An unknown first-player id falls back to the lowest PlayerId, and this sort also
			// reorders _players.
			if (firstPlayer == null) {
				_players.Sort ((left, right) => left.Player.PlayerId.CompareTo (right.Player.PlayerId));
				firstPlayer = _players [0];
			}

			_turnController.Init (firstPlayer);
			_coroutine = new Coroutine (PrepareNewTurn ());
			_startTime = Time.Now;
		}

		void ActivateCell (BattleCell cell)
		{
			_activeCell = cell;
		}

		void AfterCmd ()
		{
			for (int i = 0; i < Players.Count; ++i) {
				Players [i].AfterCmd ();
			}
		}

		/// <summary>
		/// Starts a turn. Outside setup, it first reveals every cell when no living unit-type cell
		/// lacks Invisibility. It then runs the start-of-turn phases for the player whose turn it
		/// is: energy, automatic near-me skills, HP-changing buffs and weapons, in that order. In
		/// buff-estimation mode only the buff effects run, and the finish check runs last, setup
		/// included.
		/// </summary>
		IEnumerator PrepareNewTurn ()
		{
			_battleCallback.BeginOfTurn ();
			if (!_needChooseArmy) {
				bool showinvisibles = true;
				for (int j = 0; j < _players.Count; ++j) {
					PlayerLogic pl = _players [j];
					for (int i = 0; i < pl.Cells.Length; ++i) {
						BattleCell cell = pl.Cells [i];
						if (cell.Hp > 0 && cell.Unit.BalanceData.UnitType == UnitType.Unit 
								&& !cell.HasBuff(SpecialModifer.Invisibility)) {
							showinvisibles = false;
							break;
						}
					}
				}
				if (showinvisibles) {
					for (int j = 0; j < _players.Count; ++j) {
						PlayerLogic pl = _players [j];
						for (int i = 0; i < pl.Cells.Length; ++i) {
							pl.Cells [i].MakeVisible ();
						}
					}					
				}
				if (_turnController.CurrentTurn != null) {
					if (!EnableBuffsEstimationForAi) {
						yield return RestoreEnergy ();
						yield return ProcessSkills ();
						yield return ProcessBuffsEffects ();
						yield return UseWeapons ();
					} else {
						yield return ProcessBuffsEffects ();
					}
				}
			}
			CheckFinish ();
		}

		/// <summary>
		/// The battle ends once any player is not alive. Players who withdrew by disconnect then
		/// have every unit and weapon cell set to 0 HP.
		/// </summary>
		public void CheckFinish ()
		{
			bool finished = false;
			for (int i = 0; i < _players.Count; ++i) {
				if (!_players [i].IsAlive ()) {
					finished = true;
				}
			}

			if (finished) {
				_activeCell = null;
				_state = BattleControllerState.FINISHED;
				_endTime = Time.Now;
				for (int i = 0; i < _players.Count; ++i) {
					PlayerLogic pl = _players [i];
					if (pl.State == GameState.WithdrawByDisconnect) {
						//kill army
						for (int j = 0; j < pl.Cells.Length; ++j) {
							BattleCell c = pl.Cells [j];
							if (c.Unit != null) {
								if (c.Unit.BalanceData.UnitType == UnitType.Unit || c.Unit.BalanceData.UnitType ==
								    UnitType.Weapon) {
									c.ChangeHp (-c.Hp);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns at once if the battle has finished. Otherwise it keeps the turn with the active
		/// cell while that cell is alive, has primary attacks and has targets left, so one unit can
		/// take several actions in a turn. A weapon cell is deactivated without passing the turn.
		/// With no active cell, or in buff-estimation mode, the turn passes.
		/// </summary>
		public IEnumerator EndOfTurn ()
		{
			CheckFinish ();
			if (_state == BattleControllerState.FINISHED) {
				yield break;
			}
			if (!EnableBuffsEstimationForAi && _activeCell != null) {
				if (_activeCell.Hp > 0 && _activeCell.Unit.BalanceData.PrimaryAttackEnabled &&
					_activeCell.TargetsLeft > 0) {
					yield break;
				} else if (_activeCell.Unit != null && _activeCell.Unit.BalanceData.UnitType == UnitType.Weapon) {
					ActivateCell (null);
					yield break;
				}
			}
			yield return NextTurn ();
		}

		/// <summary>
		/// During setup, the turn goes to the enemy while it still has slots. When neither side has
		/// slots, setup ends and the turn passes; otherwise the same player keeps placing. In
		/// battle, the player whose turn ends loots the enemy, the active cell and ability flag are
		/// cleared, the turn counter grows, every player runs its turn-end processing and the turn
		/// passes. Either way the new turn is then prepared.
		/// </summary>
		IEnumerator NextTurn ()
		{
			if (_needChooseArmy) {
				if (FindEnemy (_turnController.CurrentTurn).HasSlotsToSetUnits ()) {
					_turnController.NextTurn ();
				} else if (!_turnController.CurrentTurn.HasSlotsToSetUnits ()) {
					_needChooseArmy = false;
					_turnController.NextTurn ();
				}
			} else {
				if (ActivePlayer != null) {
					ActivePlayer.LootEnemy (FindEnemy (ActivePlayer));
				}
				_activeCell = null;
				_abilityUsed = false;
				_log.CurrentTurnNumber++;
				for (int i = 0; i < _players.Count; ++i) {
					_players [i].ProcessTurnEnd ();
				}
				_turnController.NextTurn ();
			}
			yield return PrepareNewTurn ();
		}

		/// <summary>
		/// Drives weapons for players that do not control them. The server side lets an
		/// AiController pick one action for the living weapon cells and always enqueues a result,
		/// even null. Each client-side call waits with null yields until an entry arrives and
		/// consumes exactly one, so it stays in step with the server. Only a primary action is then
		/// carried out, as an attack.
		/// </summary>
		IEnumerator UseWeapons ()
		{
			if (_turnController.CurrentTurn.CanControlWeapons) {
				yield break;
			}
			BattleCmdBase cmd = null;
			if (IsServerSide) {
				List<BattleCell> cells = new List<BattleCell> ();
				foreach (BattleCell cell in _turnController.CurrentTurn.Cells) {
					if (cell.Unit != null && cell.Hp > 0 && cell.Unit.BalanceData.UnitType == UnitType.Weapon) {
						cells.Add (cell);
					}
				}
				if (cells.Count > 0) {
					AiController ai = new AiController (_turnController.CurrentTurn.Player, this, _random);
					ai.Strategy.RootCells = new List<int> ();
					for (int i = 0; i < cells.Count; ++i) {
						BattleCell cell = cells [i];
						ai.Strategy.RootCells.Add (cell.CellId);
					}
					cmd = ai.Think (true, false, 1, 0, 0);
				}
				ServerSideGeneratedCmds.Add (new BattleCmdServerSideCmd () {Cmd = cmd});
			} else {
				while (ServerSideGeneratedCmds.Count == 0) {
					yield return null;
				}

				cmd = ServerSideGeneratedCmds [0].Cmd;
				ServerSideGeneratedCmds.RemoveAt (0);
			}
			if (cmd != null) {
				BattleCmdPrimaryAction primaryAction = cmd as BattleCmdPrimaryAction;
				if (primaryAction != null) {
					yield return
						ProcessAttack (_turnController.CurrentTurn.GetCell (primaryAction.SrcCell),
							FindPlayer (primaryAction.DestPlayerId).GetCell (primaryAction.DestCell));
				}
			}
		}

		/// <summary>
		/// Adds each living unit's per-turn energy for the player whose turn starts, and finishes
		/// without yielding a step.
		/// </summary>
		IEnumerator RestoreEnergy ()
		{
			foreach (BattleCell cell in _turnController.CurrentTurn.Cells) {
				if (cell.Unit != null && cell.Hp > 0 && cell.Unit.BalanceData.EnergyRestorePerTurn != 0) {
					cell.ChangeEnergy (cell.Unit.BalanceData.EnergyRestorePerTurn);
				}
			}
			yield break;
		}

		/// <summary>
		/// Summed ChangeHp buffs are negated into damage on the cell itself. A sum of +5 becomes -5
		/// damage, which heals, and a sum of -5 becomes 5 damage.
		/// </summary>
		IEnumerator ProcessBuffsEffects ()
		{
			foreach (BattleCell cell in _turnController.CurrentTurn.Cells) {
				if (cell.Unit != null && cell.Hp > 0) {
					BattleCell.BuffImpact dmgBuff = cell.ComputeBuffsImpact (cell, SpecialModifer.ChangeHp, FuncType.Sum);
					if (dmgBuff.Impact != 0) {
						dmgBuff.Impact *= -1;
						yield return DealBuffDamage (cell, cell, dmgBuff);
					}
				}
			}
		}

		/// <summary>
		/// For each living cell of the player whose turn starts, every NearMeBeforeWeapons skill is
		/// tried on each GetNearCells neighbour. All applications a cell makes go into one group,
		/// which also sums their energy costs, and that group is processed before the next cell.
		/// </summary>
		IEnumerator ProcessSkills ()
		{
			foreach (BattleCell cell in _turnController.CurrentTurn.Cells) {
				BattleCell srcCell = cell;
				DamageGroup damageGroup = null;
				if (cell.Unit != null && cell.Hp > 0) {
					for (int i = 0; i < cell.Unit.BalanceData.Skills.Length; ++i) {
						UnitSkill skill = cell.Unit.BalanceData.Skills [i];
						if (skill.Targets == Targets.NearMeBeforeWeapons) {
							List<int> list = Balance.Balance.ArmySlotsBalance.GetNearCells (cell.CellId);
							for (int j = 0; j < list.Count; j++) {
								int index = list [j];
								BattleCell nearCell = cell.PlayerLogic.GetCell (index);
								if (cell.Hp > 0) {
									BattleCell dest = nearCell;
									UnitSkill skillSrc = skill;
									if (Grid.CanUseAutomaticSkil (srcCell, dest, skillSrc)) {
										if (damageGroup == null) {
											damageGroup = new DamageGroup () {
												DamageList = new List<DamageData> ()
											};
										}

										AddApplySkillToDamageGroup (damageGroup, srcCell, skillSrc, dest);
									}
								}
							}
						}
					}
				}
				if (damageGroup != null) {
					yield return ProcessApplySkillDamagGroup (damageGroup, srcCell);
				}
			}
		}
	}
}

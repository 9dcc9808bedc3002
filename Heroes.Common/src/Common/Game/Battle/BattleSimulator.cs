using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Operations;
using Math = MathLib.Math;

namespace Heroes.Common.Game.Battle
{
  /// <summary>
  /// Runs one battle on a BattleController, keeps the full record in BattleLogData and forwards
  /// each event to the players through the optional callback. Player commands arrive through
  /// OnBattleCmd, are applied, then logged and broadcast. Afterwards the controller's logic runs
  /// until it settles, its server-side commands are moved into the log, and AI-controlled players
  /// take their turns. Setup order is: constructor, RegisterPlayer per side, PriorityPlayer,
  /// PrepareToStart, then Start, or EnsureStarted once every player has loaded. The finish callback
  /// fires once, when the controller reports FINISHED.
  /// </summary>
  public class BattleSimulator
  {
    private BattleController _battleController;
    /// <summary>
    /// One controller per AI-driven player. An auto-move adds one for a single submove only.
    /// </summary>
    private List<AiController> _aiControllers = new List<AiController>();
    private BattleLogData _log;
    private Action _onFinished;
    /// <summary>
    /// When null, nothing is broadcast, but the log is still kept.
    /// </summary>
    private BattleSimulatorCallback _cb;

    public BattleController BattleController
    {
      get{ return _battleController; }
    }

    public BattlePlayer PriorityPlayer { get; set; }

    public BattleLogData Log
    {
      get{ return _log; }

      set{ _log = value; }
    }

    // Called when new Sub-Move needs to be performed (at maximum first sub-move of every turn).
    // If this is not set, BattleSimulator will perform all sub-moves at maximum allowed speed for each turn.
    public Action OnNeedToCallPerformAiSingleMove { get; set; }

    // True if OnNeedToCallPerformAiSingleMove has been called, because of:
    // each turn at least two moves [if possible] are performed: attacker first, then defender one or more times
    // and if first defender move was sub-move, then loop continues until all submoves performed
    public bool OnNeedToCallPerformAiSingleMove_Called = false;

    /// <summary>
    /// The log's seed and battle type are read back from the controller after Init, so replaying
    /// the log rebuilds the same battle.
    /// </summary>
    public BattleSimulator(BattleType.BattleType battleType, int seed, BattleSimulatorCallback cb)
    {
      _cb = cb;
      _battleController = new BattleController(true);
      _battleController.Init (battleType, seed);
      _log = new BattleLogData();
      _log.BattleCmds = new List<BattleCmdBase>();
      _log.PlayerJoinEvents = new List<BattlePlayerJoinedEvent>();
      _log.ServerSideCmds = new List<BattleCmdServerSideCmd>();
      var e = new BattleParamsEvent { RandomSeed = _battleController.RandomSeed, BattleType = _battleController.BattleType };
      _log.BattleParamsEvent = e;
    }

    /// <summary>
    /// PriorityPlayer must be set first, since its id goes into the start event. Only players
    /// already registered get join events in the log.
    /// </summary>
    public void PrepareToStart(Action onFinished)
    {
      _onFinished = onFinished;

      var e = new BattleStartedEvent () { PriorityPlayer = PriorityPlayer.PlayerId };

      foreach (var player in BattleController.Players)
      {
        _log.PlayerJoinEvents.Add (new BattlePlayerJoinedEvent () { Player = player.Player });
      }

      _log.StartEvent = e;
    }

    /// <summary>
    /// Tells every registered player about the start, starts the controller with the priority
    /// player, settles the controller's logic, then lets AI players move and checks for an early
    /// finish.
    /// </summary>
    public void Start()
    {
      if (this._cb != null)
      {
        this._cb.BroadcastBsonEvent(_log.StartEvent, this.BattleController.Players.Select(p => p.Player.PlayerId));
      }
      BattleController.StartBattle (_log.StartEvent.PriorityPlayer);

      ProcessLogic ();
      PerformAiMove();

      TryFinalizeBattle ();
    }

    public void PrepareAndStart(Action onFinished)
    {
      PrepareToStart (onFinished);
      Start ();
    }

    /// <summary>
    /// Clearing the pause callback makes PerformAiMove loop until no AI player is to move. Nothing
    /// happens if the battle cannot start yet.
    /// </summary>
    public void ForceFinish()
    {
      if (!EnsureStarted ())
        return;

      OnNeedToCallPerformAiSingleMove = null;
      PerformAiMove ();

      TryFinalizeBattle ();
    }

    /// <summary>
    /// Returns true when the battle is past WAITING_FOR_PLAYERS or PrepareToStart has not run.
    /// Otherwise it starts the battle only once every player's loading progress has reached 1, and
    /// returns false while anyone is still loading.
    /// </summary>
    private bool EnsureStarted()
    {
      if (_battleController.State != BattleControllerState.WAITING_FOR_PLAYERS || _log.StartEvent == null)
        return true;
      foreach (var player in BattleController.Players)
      {
        if (player.PlayerNetworkState.LoadingProgress < 1m)
          return false;
      }
      Start ();
      return true;
    }

    public void OnBattleCmd(long playerId, BattleCmdBase cmd)
    {
      // An auto-move is allowed only for the player whose turn it is, and only with VIP. The
      // command itself is not logged. The AI plays one submove for the player, and that move is
      // logged and sent to everyone, the mover included.
      if (cmd is BattleCmdMakeAutoMove)
      {
        _battleController.ValidateStateAndTurn(playerId);
        PlayerLogic player = _battleController.FindPlayer(playerId);
        if (!player.Player.VipActivated)
          throw new BattleLogicException("can't use automove without activated vip");
        _aiControllers.Add (new AiController (player.Player, _battleController, new MathLib.Random ()));
        PerformAiSubmove (true);
        _aiControllers.RemoveAt (_aiControllers.Count - 1);

      }
      else
      {
        // Processing comes first, so a command that throws is neither logged nor broadcast. The
        // sender is left out of the broadcast.
        ProcessBattleControllerCmd(playerId, cmd);
        _log.BattleCmds.Add(cmd);
        NotifyPlayersInBattle(playerId, cmd);
      }

      if (!EnsureStarted ())
        return;
      PerformAiMove ();

      TryFinalizeBattle ();
    }

    /// <summary>
    /// Other players learn about the newcomer; the newcomer then gets the battle parameters and
    /// every registered player, itself included.
    /// </summary>
    public void RegisterPlayer (BattlePlayer player)
    {
      _battleController.RegisterPlayer (player);
      if (this._cb != null)
      {
        this._cb.BroadcastBsonEvent(new BattlePlayerJoinedEvent() { Player = player }, this.BattleController.Players.Select(p => p.Player.PlayerId).Where(id => id != player.PlayerId));
        SendPlayersDataToPlayer(new long[] { player.PlayerId });
      }
    }

    /// <summary>
    /// The controller is added before the Ai network state, and removed before the Connected state.
    /// ProcessBattleControllerCmd throws on a mismatch, so swapping either order would fail. After
    /// AI is turned off, the player is sent the parameters, all players and the whole command log
    /// so far, then the start event.
    /// </summary>
    public void EnableAi (long playerId, bool enable)
    {
      if (enable)
      {
        PlayerLogic player = _battleController.FindPlayer (playerId);
        _aiControllers.Add (new AiController (player.Player, _battleController, new MathLib.Random ()));
        OnBattleCmd (playerId, BattleCmdNetworkState.CreateAiState (playerId));
      }
      else
      {
        _aiControllers.RemoveAll (x => x.PlayerLogic.Player.PlayerId == playerId);
        OnBattleCmd (playerId, BattleCmdNetworkState.CreateConnectedState (playerId, 0));
        SendPlayersDataToPlayer(new long[] { playerId });
        if (this._cb != null)
        {
          if (_log != null)
          {
            foreach (var c in _log.BattleCmds)
            {
              this._cb.BroadcastBsonEvent(c, new long[]{ playerId });
            }
            foreach (var c in _log.ServerSideCmds)
            {
              this._cb.BroadcastBsonEvent(c, new long[]{ playerId });
            }
          }
          this._cb.BroadcastBsonEvent(_log.StartEvent, new long[]{ playerId });
        }
      }
    }

    private void SendPlayersDataToPlayer(IEnumerable<long> playerIds)
    {
      if (this._cb != null)
      {
        this._cb.BroadcastBsonEvent(_log.BattleParamsEvent, playerIds);
        foreach (var p in this.BattleController.Players)
        {
          this._cb.BroadcastBsonEvent(new BattlePlayerJoinedEvent() { Player = p.Player }, playerIds);
        }
      }
    }

    /// <summary>
    /// Network-state commands must match AI ownership: the Ai state requires an AI controller for
    /// the player, and any other state forbids one.
    /// </summary>
    private void ProcessBattleControllerCmd(long playerId, IOperation op)
    {
      if (op is BattleCmdNetworkState)
      {
        var foundAiPlayerList = (op as BattleCmdNetworkState);
        var foundAiPlayer = _aiControllers.Find(ctrl => ctrl.PlayerLogic.Player.PlayerId == playerId);
        if ((foundAiPlayer != null) != (foundAiPlayerList.PlayerState == BattleCmdNetworkState.State.Ai))
          throw new Exception("BattleCmdNetworkState state mismatch");
      }
      _battleController.ProcessCmd (playerId, op);
      ProcessLogic ();
    }

    private void BroadcastServerSideEvents()
    {
      // The list is cleared after the loop, so each server-side command is logged and broadcast
      // once. -1 is passed as the mover, so no player id other than -1 is left out.
      foreach (var op in _battleController.ServerSideGeneratedCmds)
      {
        _log.ServerSideCmds.Add (op);
        NotifyPlayersInBattle (-1, op);
      }

      _battleController.ServerSideGeneratedCmds.Clear ();
    }

    private void ProcessLogic()
    {
      // Repeats the controller's logic step until it reports that it is done, then sends out what
      // it generated.
      do
      {
      } while (!_battleController.ProcessLogic());
      BroadcastServerSideEvents ();
    }

    public bool NeedAiMove()
    {
      if (this._battleController.State == BattleControllerState.FINISHED)
        return false;
      var ctrl = _aiControllers.Find (x => x.PlayerLogic == _battleController.ActivePlayer);
      if (ctrl == null)
        return false;
      return true;
    }

    /// <summary>
    /// Estimates how much move queue the AI may plan. moveCombinationsCount is the product of every
    /// player's living cell counts, and floor(log base that product of 3000) picks the queue
    /// lengths. For example, 5 × 5 = 25 gives 2, so 1 weapon and 1 spell move; 3 × 2 = 6 gives 4,
    /// so 3 and 1; 10 × 10 = 100 gives 1, so 1 and 0.
    /// </summary>
    private void PerformAiSubmove(bool notifyAll=false)
    {
      // predict available submoves
      int moveCombinationsCount = 1;
      int availableSpellsTotal = 0;
      for (int i = 0; i < _battleController.Players.Count; i++)
      {
        int availableCellsCount = 0;
        var p = _battleController.Players [i];
        for (int j = 0; j < p.Cells.Count(); j++)
        {
          if(p.Cells [j].Hp>0)
            availableCellsCount++;
        }
        moveCombinationsCount *= availableCellsCount;
        availableSpellsTotal += p.SpellPoints;
      }

      int predictedWeaponMoves = 1;
      int predictedSpellMoves = 0;
      // A product of 0 or 1 has no usable log base, so the default of one weapon move and no spell
      // moves is kept.
      if (moveCombinationsCount > 1)
      {
        int magicPow = Math.RoundToInt (System.Math.Floor (System.Math.Log (3000, moveCombinationsCount)));
        switch (magicPow)
        {
        case 0:
        case 1:
          predictedWeaponMoves = 1;
          predictedSpellMoves = 0;
          break;
        case 2:
          predictedWeaponMoves = 1;
          predictedSpellMoves = 1;
          break;
        case 3:
          predictedWeaponMoves = 2;
          predictedSpellMoves = 1;
          break;
        case 4:
          predictedWeaponMoves = 3;
          predictedSpellMoves = 1;
          break;
        default:
          predictedWeaponMoves = 4;
          predictedSpellMoves = 1;
          break;
        }
      }

      // do not allow big queue if no available spells
      if (availableSpellsTotal == 0)
      {
        // Spell slots become weapon slots; for example, 3 weapon and 1 spell become 4 weapon
        // moves.
        predictedWeaponMoves += predictedSpellMoves;
        predictedSpellMoves = 0;
      }




      var ctrl = _aiControllers.Find (x => x.PlayerLogic == _battleController.ActivePlayer);
      // do not forbid hold turn here
      var cmd = ctrl.Think(false, true, predictedWeaponMoves, int.MaxValue, predictedSpellMoves);
      // A command the controller rejects is replaced by a withdrawal for that player, and only the
      // command that was actually applied is logged.
      try
      {
        ProcessBattleControllerCmd(ctrl.PlayerLogic.Player.PlayerId, cmd);
      }
      catch (BattleLogicException)
      {
        cmd = new BattleCmdWithdrawBattle() { PlayerId = ctrl.PlayerLogic.Player.PlayerId };
        ProcessBattleControllerCmd(ctrl.PlayerLogic.Player.PlayerId, cmd);
      }

      _log.BattleCmds.Add (cmd);
      NotifyPlayersInBattle (ctrl.PlayerLogic.Player.PlayerId, cmd, notifyAll);
    }

    /// <summary>
    /// Plays submoves while an AI player is active. When a callback is set and the active player
    /// changes, the callback is called once and the loop stops; if it has already been called in
    /// this pass, the loop just stops. Without a callback, play continues across players until no
    /// AI move is needed.
    /// </summary>
    public void PerformAiSingleMove()
    {
      OnNeedToCallPerformAiSingleMove_Called = false;

      PlayerLogic prevMovePlayer = _battleController.ActivePlayer;
      while (NeedAiMove())
      {
        if (prevMovePlayer != _battleController.ActivePlayer && OnNeedToCallPerformAiSingleMove != null)
        {
          // do not make attack by second player if first player made only sub-move
          if (OnNeedToCallPerformAiSingleMove_Called)
            break;
          OnNeedToCallPerformAiSingleMove_Called = true;
          OnNeedToCallPerformAiSingleMove();
          break;
        }
        PerformAiSubmove();
      }

      TryFinalizeBattle();
    }

    /// <summary>
    /// Without a callback, full moves run until no AI move is needed. With one, it fires only until
    /// PerformAiSingleMove clears the flag, so repeated calls in between do nothing.
    /// </summary>
    void PerformAiMove()
    {
      if (OnNeedToCallPerformAiSingleMove == null)
      {
        while (NeedAiMove())
          PerformAiSingleMove();
      }
      else if (!OnNeedToCallPerformAiSingleMove_Called)
      {
        OnNeedToCallPerformAiSingleMove_Called = true;
        OnNeedToCallPerformAiSingleMove();
      }
    }

    private void TryFinalizeBattle()
    {
      if (_battleController.State == BattleControllerState.FINISHED)
      {
        if (_onFinished != null)
          _onFinished ();
        // Cleared after the call, so later calls do not run the finish action again.
        _onFinished = null;
      }
    }

    private void NotifyPlayersInBattle(long movedPlayerId, IOperation op, bool notifyAll=false)
    {
      if (this._cb != null)
      {
        // The mover is left out unless notifyAll is set.
        this._cb.BroadcastBsonEvent(op, this.BattleController.Players.Select(p => p.Player.PlayerId).Where(id => id != movedPlayerId || notifyAll));
      }
    }
  }
}

/*
 * Runs one battle on the client by passing either live network events or a stored battle log into
 * a BattleController. The live Init subscribes to four event types (player joined, battle started,
 * battle params, battle commands). The replay Init replays a log's params, joins and start event
 * directly and then queues its recorded commands. Commands wait in the _events queue, and
 * ProcessEvents hands them to the controller one at a time. After each step, ProcessLogic is
 * called repeatedly until it returns true. Dispose drops the network subscriptions, and
 * _myPlayerLogic marks which registered player is the local one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Client.NetworkClient;
using Heroes.Common.Game;
using Heroes.Common.Game.Battle;
using Heroes.Common.Operations;
using BattleTypeId = Heroes.Common.Game.BattleType;

public class BattleLogic : IDisposable
{
    private NetworkConnection _netConnection;

    private BattleController _battleController;
    public BattleController BattleController { get { return _battleController; } }
    private PlayerLogic _myPlayerLogic;
    public PlayerLogic MyPlayerLogic { get { return _myPlayerLogic; } }
    private BattleResultsDelegate _onBattleResults;
    private bool _isReplayMode;
    public bool IsReplayMode { get { return _isReplayMode; } }

    public BattleLogEntry ReplayLogEntry { get; set; }

    public BattleLogData ReplayLogData { get; set; }
    
    public bool HasPendingEvents { get { return _events.Count > 0; } }
    private Queue<BattleCmdBase> _events = new Queue<BattleCmdBase>();
    
    private List<ISubscription> _subscriptions = new List<ISubscription>();

    public BattleLogic(NetworkConnection netConnection)
    {
        _netConnection = netConnection;
        // The live Init replaces this controller with a new one, so nothing done to it before Init
        // carries over.
        _battleController = new BattleController(false);
    }

    public void Init(ArmySquad playerArmy, BattleResultsDelegate onResults)
    {
        // Subscriptions are kept so Dispose can unsubscribe them; the BattleCmdBase subscription
        // routes every command into OnEvent(BattleCmdBase).
        _subscriptions.Add(_netConnection.EventHandler.Subscribe<BattlePlayerJoinedEvent>(OnEvent));
        _subscriptions.Add(_netConnection.EventHandler.Subscribe<BattleStartedEvent>(OnEvent));
        _subscriptions.Add(_netConnection.EventHandler.Subscribe<BattleParamsEvent>(OnEvent));
        _subscriptions.Add(_netConnection.EventHandler.Subscribe<BattleCmdBase>(OnEvent));

        _onBattleResults = onResults;
        _battleController = new BattleController(false);
    }

    /// <summary>
    /// Order matters here. Params come first because they call the controller's Init with battle
    /// type and random seed. Players are registered next so FindPlayer can find them. The start
    /// event follows, and only then are recorded commands queued and server-side commands stored.
    /// </summary>
    public void Init(BattleLogEntry logEntry, BattleLogData logData)
    {
        _isReplayMode = true;
        ReplayLogEntry = logEntry;
        ReplayLogData = logData;
        
        OnEvent(logData.BattleParamsEvent);

        foreach (BattlePlayerJoinedEvent playerJoin in logData.PlayerJoinEvents)
        {
            OnEvent(playerJoin);
        }

        // In PvP the local side is the attacker when the local profile id matches the attacker;
        // otherwise the defender is taken, even if neither id matches.
        if (logEntry.BattleType == BattleTypeId.Pvp)
        {
            if (logEntry.Attacker.PlayerId == _netConnection.PublicProfile.Id)
                _myPlayerLogic = _battleController.FindPlayer(logEntry.Attacker.PlayerId);
            else
                _myPlayerLogic = _battleController.FindPlayer(logEntry.Defender.PlayerId);
        }
        else
            _myPlayerLogic = _battleController.FindPlayer(_netConnection.PublicProfile.Id);

        OnEvent(logData.StartEvent);

        foreach (BattleCmdBase cmd in logData.BattleCmds)
        {
            _events.Enqueue(cmd);
        }

        foreach (var serverCmd in logData.ServerSideCmds)
        {
            _battleController.ServerSideGeneratedCmds.Add(serverCmd);
        }
    }

    public void ApplyBattleResults()
    {
        // The request is sent, and the same results are then applied locally to the private
        // profile. The results callback is only set by the live Init, so replays skip it.
        _netConnection.Protocol.SendBsonOperation(new ApplyBattleResultsRequest());
        BattleController.BattleType.ApplyBattleResults(MyPlayerLogic.Player.PlayerId,
            _netConnection.PrivateProfile, _battleController.GetBattleResults(), true);

        if (_onBattleResults != null)
            _onBattleResults(_battleController.GetBattleResults());
    }

    public void Dispose()
    {
        foreach (ISubscription subscr in _subscriptions)
            subscr.Unsubscribe();

        _subscriptions.Clear();
    }

    public void ReportLoadingProgress(decimal progress)
    {
        // Replays report nothing. Live play builds a connected-state command, feeds it locally
        // through OnEvent (queuing it) and then sends it.
        if (IsReplayMode)
            return;

        BattleCmdNetworkState op = BattleCmdNetworkState.CreateConnectedState(_netConnection.PublicProfile.Id, progress);
        OnEvent(op);

        _netConnection.Protocol.SendBsonOperation(op);
    }

    public void ExecuteCmd(IOperation op)
    {
        // The local player's command is applied immediately under their own profile id before
        // being sent, so local state does not wait for the server.
        _battleController.ProcessCmd(_netConnection.PublicProfile.Id, op);
        _netConnection.Protocol.SendBsonOperation(op);
    }

    public bool ProcessLogic()
    {
        return _battleController.ProcessLogic();
    }

    /// <summary>
    /// Handles at most one queued command per call. It does nothing while the queue is empty or the
    /// controller is mid-processing. Network-state commands pass in any controller state, while
    /// other commands wait until the controller is WORKING. Each is processed with player id 0.
    /// </summary>
    public void ProcessEvents()
    {
        if (_events.Count == 0)
            return;

        if (_battleController.IsInProcessing)
            return;

        var op = _events.Peek();
        if (op is BattleCmdNetworkState || _battleController.State == BattleControllerState.WORKING)
        {
            _events.Dequeue();
            _battleController.ProcessCmd(0, op);
        }
    }

    private void OnEvent(BattlePlayerJoinedEvent op)
    {
        _battleController.RegisterPlayer(op.Player);
        // Only the first join whose player id equals the local profile id sets the local player;
        // later matches are ignored.
        if (_myPlayerLogic == null && _netConnection.PublicProfile.Id == op.Player.PlayerId)
            _myPlayerLogic = _battleController.FindPlayer(op.Player.PlayerId);
    }

    private void OnEvent(BattleStartedEvent op)
    {
        _battleController.StartBattle(op.PriorityPlayer);

        // When the queue holds anything besides network-state commands, logic is first run to
        // completion. The queue is then drained by alternating one event with a full logic loop
        // before the handler is told the battle can start.
        if(_events.Any(e => !(e is BattleCmdNetworkState))) // Replay mode
        {
            while(!ProcessLogic()) {}

            while (_events.Count > 0)
            {
                ProcessEvents();
                while(!ProcessLogic()) {}
            }
        }

        if (_netConnection.BattleStateHandler != null)
            _netConnection.BattleStateHandler.OnReadyToStartBattle();
    }

    private void OnEvent(BattleParamsEvent op)
    {
        _battleController.Init(op.BattleType, op.RandomSeed);
    }

    private void OnEvent(BattleCmdBase op)
    {
        // Server-side commands are stored on the controller for it to consume, not queued as
        // events.
        if (op is BattleCmdServerSideCmd)
            _battleController.ServerSideGeneratedCmds.Add((BattleCmdServerSideCmd)op);
        else
            _events.Enqueue(op);

        // An IDLE controller processes the new event at once and runs logic until it reports done.
        if (_battleController.State == BattleControllerState.IDLE)
        {
            ProcessEvents();
            while (!ProcessLogic()) { }
        }
    }
}

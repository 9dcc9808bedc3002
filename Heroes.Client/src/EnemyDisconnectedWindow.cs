/*
 * Shows a window while the opposing player is disconnected, saying whether they will be replaced
 * by AI or lose, with a countdown of the reconnect timeout. OnInitialize finds the enemy,
 * subscribes to its network state, picks the message and records the start time. OnUpdate
 * refreshes the countdown every frame. The enemy's state event closes the window through Stop once
 * they are back.
 */
using Heroes.Client.NetworkClient;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;

public class EnemyDisconnectedWindow : Window
{
    private Time _startTime;
    private Time _timeout;

    public EnemyDisconnectedWindow()
    {

    }
    protected override void OnInitialize()
    {
        base.OnInitialize();
        
        IgnoreGoBack = true;
        BattleLogic battleLogic = GameManager.NetworkConnection.BattleLogic;
        var myPlayerLogic = battleLogic.MyPlayerLogic;
        // Starts as the local player, so it stays set if the loop finds no other player.
        var enemyPlayerLogic = myPlayerLogic;
        foreach (var pl in battleLogic.BattleController.Players)
            if (pl != myPlayerLogic)
            {
                enemyPlayerLogic = pl;
                break;
            }

        enemyPlayerLogic.PlayerNetworkStateEvent += Enemy_PlayerNetworkStateEvent;

        // The battle type decides, by the enemy's id, which of the two messages is shown.
        if (battleLogic.BattleController.BattleType.ShouldBeReplacedByAi(enemyPlayerLogic.Player.PlayerId))
            Utils.SetText(gameObject, "MessageText", GameEngine.Localization.GetTextForce("enemy_disconnected_will_be_ai"));
        else
            Utils.SetText(gameObject, "MessageText", GameEngine.Localization.GetTextForce("enemy_disconnected_will_lose"));

        _startTime = GameManager.NetworkConnection.CurrentThinkTime;
        _timeout = battleLogic.BattleController.BattleType.GetReconnectTimeout(myPlayerLogic.Player.PlayerId);
        UpdateTimer();
    }
    protected override void OnUpdate()
    {
        base.OnUpdate();
        
        UpdateTimer();
    }
    private void UpdateTimer()
    {
        // Remaining time is the timeout minus the think time elapsed, clamped at zero: a 30 s
        // timeout with 12 s elapsed shows 18 s, and after 35 s it shows 0.
        int secondsLeft = UnityEngine.Mathf.Max(0, (_timeout - (GameManager.NetworkConnection.CurrentThinkTime - _startTime)).Seconds);
        Utils.SetText(gameObject, "TimerText", Utils.FormatTime(Time.FromSeconds(secondsLeft)));
    }

    /// <summary>
    /// Closes the window when the enemy has reconnected, or has finished loading the battle with
    /// progress exactly 1.
    /// </summary>
    private void Enemy_PlayerNetworkStateEvent(Heroes.Common.Operations.BattleCmdNetworkState arg)
    {
        if (arg.PlayerState == Heroes.Common.Operations.BattleCmdNetworkState.State.Reconnected)
        {
            Stop();
        }
        else if (arg.PlayerState == Heroes.Common.Operations.BattleCmdNetworkState.State.LoadingBattle && arg.LoadingProgress == 1.0m)
        {
            Stop();
        }
    }
}

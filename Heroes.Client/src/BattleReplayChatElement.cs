/*
 * Chat row for a message that may carry a battle replay. The replay button is shown only when the
 * message has a positive replay id. Pressing it asks the server for that battle's log and starts
 * playback from the response.
 */
using Heroes;
using Heroes.Common;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using UnityEngine;

public class BattleReplayChatElement : ChatElement {
	public override void Init(Window parentWnd, ChatMessage msg)
	{
		base.Init (parentWnd, msg);

		// The handler reads Message when the button is clicked, so it uses whichever message
		// OnChatMessage stored last.
		gameObject.ApplyClickAction("ReplayButton", () => {
		    GameManager.NetworkConnection.Protocol.SendBsonOperation(new BattleLogDataRequest {
				BattleId = Message.Data.BattleReplayId
			}, (OperationResponse response) => {
				BattleLogDataResponse logResponse = response.Extract<BattleLogDataResponse>();

				GameManager.NetworkConnection.StartBattleReplay(logResponse.LogEntry, logResponse.LogData);
			});
		});
	}

	public override void OnChatMessage(ChatMessage msg)
	{
		base.OnChatMessage(msg);

		if(msg.Data.BattleReplayId > 0) {
			gameObject.SetVisible("ReplayNotAvailableText", false);
			gameObject.SetVisible("ReplayButton", true);
		} else {
			gameObject.SetVisible("ReplayNotAvailableText", true);
			gameObject.SetVisible("ReplayButton", false);
		}
	}

	void Start () {
		
	}

	void Update () {
		
	}
}

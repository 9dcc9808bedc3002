/*
 * Connects the private profile's daily quest slots to the server. Skipping runs the request's
 * shared logic locally before sending it. Closing runs the quest's close step, processes it until
 * it reports no more work, then tells the slot manager. A server update is acknowledged by task
 * id, applied to the manager, and announced with one slot-update event per slot in the update.
 */
using System.Collections.Generic;
using Heroes.Client.NetworkClient;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Operations;

public class DailyQuestLogic
{
    private NetworkConnection _netConnection;
    private List<ISubscription> _subscriptions = new List<ISubscription>();
    private WeakEvent<int> _slotUpdateEvent = new WeakEvent<int>();

    public event WeakEvent<int>.EventDelegate OnSlotUpdate
    {
        add { _slotUpdateEvent.Add(value); }
        remove { _slotUpdateEvent.Remove(value); }
    }

    public DailyQuestLogic(NetworkConnection netConnection)
    {
        _netConnection = netConnection;

        _subscriptions.Add(_netConnection.EventHandler.Subscribe<UpdateDailyQuestsEvent>(OnEvent));
    }

    public void SkipQuest(int slotId)
    {
        var skipDailyQuestRequest = new SkipDailyQuestRequest();
        skipDailyQuestRequest.SlotId = slotId;

        skipDailyQuestRequest.ExecuteCommonLogic(_netConnection);
        _netConnection.Protocol.SendBsonOperation(skipDailyQuestRequest);
    }

    public void CloseQuest(int slotId)
    {
        Quest quest = Balance.QuestBalance.GetData(_netConnection.PrivateProfile.DailyQuestManager.Slots[slotId].QuestId);
        quest.Close(_netConnection.QuestExecutionContext);
        // Process is repeated until it returns false, so all work triggered by closing finishes
        // before the slot is marked closed.
        while (quest.Process(_netConnection.QuestExecutionContext))
        {
        }
        _netConnection.PrivateProfile.DailyQuestManager.OnSlotClosed(slotId);
    }

    private void OnEvent(UpdateDailyQuestsEvent op)
    {
        // The task acknowledgement is sent before the changes are applied locally.
        _netConnection.Protocol.SendBsonOperation(new ApplyTaskRequest {TaskId = op.TaskId});
        _netConnection.PrivateProfile.DailyQuestManager.ApplyChanges(_netConnection.QuestExecutionContext, op);

        foreach (var slot in op.DailyQuestSlots)
        {
            _slotUpdateEvent.Raise(slot.SlotId);
        }
    }
}

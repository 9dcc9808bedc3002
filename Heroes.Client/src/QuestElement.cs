/*
 * Renders one quest row. Setting Quest redraws everything: icon, title, description and reward,
 * then panels chosen by quest state. Event quests then get one progress bar, and other quests get
 * one clickable child per finish condition that opens a detail window. Init must be used rather
 * than assigning Quest alone, since it stores the parent window the condition windows link to and
 * wires the reward button.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using UnityEngine;

using Heroes.Common.NetworkFramework;


public class QuestElement : MonoBehaviour
{
	public QuestElement()
	{
	}

    /// <summary>
    /// Backing field; every assignment through Quest re-renders the whole row.
    /// </summary>
    private Quest _quest;
	public Quest Quest
	{
	    get { return _quest; }
        set
        {
            _quest = value;
            
            // The icon sprite name is built from the quest edid, for example "quest_<edid>_icon".
            Utils.SetSprite(gameObject, "QuestIcon", "quest_" + _quest.GetEdid() + "_icon");
            Utils.SetText(gameObject, "QuestTitle", _quest.Logic.GetTitleText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization));
                
            string text = _quest.Logic.GetDescriptionText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization);
            Utils.SetText(gameObject, "QuestDescription", text);
            Utils.SetVisible(gameObject, "QuestDescription", !string.IsNullOrEmpty(text));
                

            // Three reward cases: item rewards are listed; with no items but an IAP edid, only the
            // localized "reward_iap" text shows; with neither, both are hidden.
            ItemStorage reward = _quest.Logic.GetReward(GameManager.NetworkConnection.QuestExecutionContext);
            if (reward != null)
            {
                Utils.SetItemStorage(gameObject, "Reward", reward, null, false, null);
                Utils.SetVisible(gameObject, "RewardText", false);
            }
            else if (!string.IsNullOrEmpty(_quest.Logic.RewardIAPEdid))
            {
                Utils.SetVisible(gameObject, "Reward", false);
                
                Utils.SetVisible(gameObject, "RewardText", true);
                Utils.SetText(gameObject, "RewardText", GameEngine.Localization.GetTextForce("reward_iap"));
            }
            else
            {
                Utils.SetVisible(gameObject, "Reward", false);
                Utils.SetVisible(gameObject, "RewardText", false);
            }


            // Finished shows the reward button, Closed shows only the completed text, and any
            // other state shows progress and the reward panel.
            QuestState state = _quest.GetState(GameManager.NetworkConnection.QuestExecutionContext);
            if (state == QuestState.Finished)
            {
                Utils.SetVisible(gameObject, "ProgressPanel", false);
                Utils.SetVisible(gameObject, "GetRewardButton", true);
                Utils.SetVisible(gameObject, "RewardPanel", true);
                Utils.SetVisible(gameObject, "CompletedText", false);
            }
            else if (state == QuestState.Closed)
            {
                Utils.SetVisible(gameObject, "ProgressPanel", false);
                Utils.SetVisible(gameObject, "GetRewardButton", false);
                Utils.SetVisible(gameObject, "RewardPanel", false);
                Utils.SetVisible(gameObject, "CompletedText", true);
            }
            else
            {
                Utils.SetVisible(gameObject, "ProgressPanel", true);
                Utils.SetVisible(gameObject, "GetRewardButton", false);
                Utils.SetVisible(gameObject, "RewardPanel", true);
                Utils.SetVisible(gameObject, "CompletedText", false);
            }

            // The ConditionPrefab child itself stays hidden; only the copies made below display
            // conditions.
            Utils.SetVisible(gameObject, "ConditionPrefab", false);
            if (_quest.Tag == QuestTag.Event)
            {
                float progress = _quest.Logic.GetProgressValue(GameManager.NetworkConnection.QuestExecutionContext);
                // A value of -1 means nothing to measure, and it hides the progress panel even
                // though the state branch above made it visible.
                if (progress != -1)
                {
                    GameObject pr = Utils.SetProgress(gameObject, "Progress", progress);
                    Utils.SetText(pr, "Text", _quest.Logic.GetProgressText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization));
                }
                else
                {
                    Utils.SetVisible(gameObject, "ProgressPanel", false);
                }
            }
            else
            {
                List<QuestCondition> conditions;

                // A ConditionBatch lists each of its sub-conditions; any other finish condition
                // becomes a one-item list.
                ConditionBatch cb = _quest.Logic.FinishCondition as ConditionBatch;
                if (cb != null)
                {
                    conditions = new List<QuestCondition>(cb.Conditions);
                }
                else
                {
                    conditions = new List<QuestCondition>();
                    conditions.Add(_quest.Logic.FinishCondition);
                }

                // Rebuilt on every assignment and filled by the per-copy delegate below, one entry
                // per condition.
                _conditions = new List<QuestConditionElement>();
                Utils.InstantiateFromPrefab(gameObject, string.Empty, "ConditionPrefab", conditions.Count, delegate(int id, GameObject obj)
                {
                    var component = obj.RequireComponent<QuestConditionElement>();
                    component.QuestCondition = conditions[id];
                    _conditions.Add(component);

                    QuestCondition condition = conditions[id];
                    Utils.SetText(obj, "ConditionTitle", condition.GetTitleText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization));

                    // A Finished quest ticks every condition without evaluating it; otherwise each
                    // condition is executed against the context to decide its tick.
                    bool isPassed = state == QuestState.Finished || condition.Execute(GameManager.NetworkConnection.QuestExecutionContext);
                    Utils.SetVisible(obj, "Check", isPassed);
                    Utils.SetVisible(obj, "ConditionCompleted", isPassed);

                    

                    Utils.ApplyClickAction(obj, () =>
                    {
                        GameManager.WindowManager.Create("Windows/QuestsWindowDesc", delegate(Window wnd)
                        {
                            // Reads _wnd when clicked, so it relies on Init having stored the
                            // parent window.
                            _wnd.RegisterLink(wnd);
                            
                            wnd.IsDeleteOnStop = true;
                            wnd.IsModal = true;
                            
                            wnd.Run();

                            // Tries an image named after the condition's edid first, and falls
                            // back to one named after its type when SetSprite returns false.
                            if (!Utils.SetSprite(wnd.gameObject, "QuestDescImage", "condition_" + condition.Edid))
                            {
                                Utils.SetSprite(wnd.gameObject, "QuestDescImage", "condition_" + condition.GetType().Name);
                            }

                            Utils.SetText(wnd.gameObject, "QuestDescText", condition.GetDescriptionText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization));
                        });
                    });
                });
            }
        }
	}

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    // _conditions list is only for debugging, to peek currently running conditions
    private List<QuestConditionElement> _conditions;
    /// <summary>
    /// Null until a non-event quest has been assigned.
    /// </summary>
    public List<QuestConditionElement> Conditions
    {
        get { return _conditions; }
    }

    private QuestsWindow _wnd;


    /// <summary>
    /// _wnd is stored before Quest is assigned. The reward button re-reads the reward when clicked;
    /// if there is neither an item reward nor an IAP edid, the click does nothing.
    /// </summary>
    public void Init(QuestsWindow wnd, Quest quest, Action deleteSelf)
    {
        _wnd = wnd;
        Quest = quest;

        Utils.ApplyClickAction(gameObject, "GetRewardButton", () =>
        {
            ItemStorage reward = _quest.Logic.GetReward(GameManager.NetworkConnection.QuestExecutionContext);
			
			if (reward != null)
            {
                GameUtils.PlayRewardSound(reward);
                _quest.Close(GameManager.NetworkConnection.QuestExecutionContext);

                // After closing, Process is called repeatedly until it returns false, and only
                // then is the row removed through deleteSelf.
                while (_quest.Process(GameManager.NetworkConnection.QuestExecutionContext))
                {
                }

                deleteSelf();
            }
            else if (!string.IsNullOrEmpty(_quest.Logic.RewardIAPEdid))
            {
                // A quest rewarded by purchase opens the shop on its premium view and stops the
                // quests window.
                GameManager.WindowManager.Create("Shop/Shop", delegate(ShopItemsWindow shopWnd)
                {
                    shopWnd.IsDeleteOnStop = true;
                    shopWnd.IsModal = true;
                    
                    shopWnd.Run();
                    shopWnd.OpenPremiumView();

                    _wnd.Stop();
                });
            }
        });
    }
}

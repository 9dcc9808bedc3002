/*
 * Shows one daily quest slot. Init stores the slot index, subscribes to the slot update event and
 * draws at once. UpdateView looks up the slot's quest and shows the quest panel with skip or
 * reward controls while the quest is Open or Finished. In any other state it shows a cooldown
 * panel. The cooldown countdown is a closure kept in _updateTimeAction and run every frame by
 * Update.
 */
using System;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using UnityEngine;
using Time = Heroes.Common.NetworkFramework.Time;

public class DailyQuestElement : MonoBehaviour
{
    private QuestsWindow _wnd;
    private int _slotId;

    /// <summary>
    /// Non-null only while a cooldown countdown is on screen; UpdateView clears it first and sets
    /// it again only in the countdown branch.
    /// </summary>
    private Action _updateTimeAction;
    
    public void Init(QuestsWindow wnd, int slotId)
    {
        _wnd = wnd;
        _slotId = slotId;

        GameManager.NetworkConnection.DailyQuestLogic.OnSlotUpdate += DailyQuestLogic_OnSlotUpdate;

        UpdateView();
    }

    private void DailyQuestLogic_OnSlotUpdate(int arg)
    {
        // The event fires for any slot, so only updates for this element's own index cause a
        // redraw.
        if (arg == _slotId)
        {
            UpdateView();
        }
    }

    private void UpdateView()
    {
        // Stops any countdown left from the previous state before the new state is worked out.
        _updateTimeAction = null;

        DailyQuestManager.DailyQuestSlot slot = GameManager.NetworkConnection.PrivateProfile.DailyQuestManager.Slots[_slotId];
        Quest quest = Balance.QuestBalance.GetData(slot.QuestId);
        // If the slot's QuestId has no balance data, the state stays Initial, which leads to the
        // cooldown panel.
        QuestState state = QuestState.Initial;
        if (quest != null)
        {
            state = quest.GetState(GameManager.NetworkConnection.QuestExecutionContext);
        }

        // Open means in progress and Finished means the reward is waiting; every other state, or a
        // missing quest, falls through to the cooldown panel.
        if (quest != null && (state == QuestState.Finished || state == QuestState.Open))
        {
            Utils.SetVisible(gameObject, "QuestPanel", true);
            Utils.SetVisible(gameObject, "CooldownPanel", false);
        
            // Also read by the GetRewardButton handler below, which does nothing when it is null.
            ItemStorage reward = quest.Logic.GetReward(GameManager.NetworkConnection.QuestExecutionContext);
            if (reward != null)
            {
                Utils.SetItemStorage(gameObject, "Reward", reward, null, false, null);
            }

            if(state == QuestState.Open)
            {
                Utils.SetVisible(gameObject, "GetRewardButton", false);
                Utils.SetVisible(gameObject, "SkipDailyQuestButton", true);
                
                float progress = quest.Logic.GetProgressValue(GameManager.NetworkConnection.QuestExecutionContext);
                // A progress value of -1 means the quest has nothing to measure, so the progress
                // panel is hidden.
                if (progress != -1)
                {
                    Utils.SetVisible(gameObject, "ProgressPanel", true);

                    GameObject pr = Utils.SetProgress(gameObject, "Progress", progress);
                    Utils.SetText(pr, "Text", quest.Logic.GetProgressText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization));
                }
                else
                {
                    Utils.SetVisible(gameObject, "ProgressPanel", false);
                }
                

                Utils.ApplyClickAction(gameObject, "SkipDailyQuestButton", () =>
                {
                    // A free skip is offered once FreeSkipNextRefreshTime is at or before the
                    // current think time; otherwise the paid skip window opens.
                    if (GameManager.NetworkConnection.PrivateProfile.DailyQuestManager.FreeSkipNextRefreshTime <=
                        GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime)
                    {

                        GameManager.WindowManager.Create("Windows/ForFreeWindow", delegate(OkMessageBox msgBox)
                        {
                            msgBox.IsModal = true;
                            msgBox.IsDeleteOnStop = true;
                            msgBox.Run();
                            msgBox.Layer = WindowLayers.SystemMessages;
                            msgBox.Title = GameEngine.Localization.GetTextForce("quests_window/daily_ask_skip_title");
                            msgBox.Text = GameEngine.Localization.GetTextForce("quests_window/daily_ask_skip_free_text");
                            msgBox.OkButtonText = GameEngine.Localization.GetTextForce("quests_window/daily_ask_skip_free_ok_button");

                            // Only confirming with OK skips the slot; redrawing right away keeps
                            // the view current without waiting for the slot update event.
                            msgBox.OnCloseEvent += delegate(bool ok)
                            {
                                if (ok)
                                {
                                    GameManager.NetworkConnection.DailyQuestLogic.SkipQuest(_slotId);
                                    UpdateView();
                                }
                            };
                        });

                    }
                    else
                    {
                        GameManager.WindowManager.Create("Windows/NotEnoughMoneyWindow", delegate(NotEnoughMoneyWindow wnd)
                        {
                            wnd.IsDeleteOnStop = true;
                            wnd.IsModal = true;
                            wnd.Run();

                            wnd.Title = GameEngine.Localization.GetTextForce("quests_window/daily_ask_skip_title");

							
							// Always positive here, because this branch runs only when the free
							// skip refresh time is still ahead.
							Time remainingTime = GameManager.NetworkConnection.PrivateProfile.DailyQuestManager.FreeSkipNextRefreshTime - GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime;
							
							
                            wnd.Message = GameEngine.Localization.GetTextForce("quests_window/daily_ask_skip_paid_text").Replace("%time%", Utils.FormatTime(remainingTime));

                            // Binds the Action button to the skip price; its callback closes this
                            // window, skips the slot and redraws.
                            Utils.ApplyItemSpendAction(wnd.gameObject, "Action", Balance.CommonBalance.DailyQuestBalance.SkipPrice, delegate
                            {
                                wnd.Stop();
                                GameManager.NetworkConnection.DailyQuestLogic.SkipQuest(_slotId);
                                UpdateView();
                            });
                        });
                    }
                });
            }
            else
            {
                Utils.SetVisible(gameObject, "ProgressPanel", false);
                Utils.SetVisible(gameObject, "GetRewardButton", true);
                Utils.SetVisible(gameObject, "SkipDailyQuestButton", false);

                Utils.ApplyClickAction(gameObject, "GetRewardButton", () =>
                    {
                        // With no item reward the button does nothing; otherwise the slot's quest
                        // is closed and the view redrawn.
                        if (reward != null)
                        {
                            GameUtils.PlayRewardSound(reward);
                            GameManager.NetworkConnection.DailyQuestLogic.CloseQuest(_slotId);
                            UpdateView();
                        }
                    });
            }
                
            string text = quest.Logic.GetDescriptionText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization);
            Utils.SetText(gameObject, "QuestDescription", text);
            // An empty description hides its label instead of leaving a blank line.
            Utils.SetVisible(gameObject, "QuestDescription", !string.IsNullOrEmpty(text));
        }
        else
        {
            Utils.SetVisible(gameObject, "QuestPanel", false);
            Utils.SetVisible(gameObject, "CooldownPanel", true);

            // A Closed quest, or a generation time already passed, shows the refreshing text with
            // no countdown.
            if (state == QuestState.Closed || slot.NextGenTime < GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime)
            {
                Utils.SetText(gameObject, "CooldownText", GameEngine.Localization.GetTextForce("quests_window/daily_refreshing"));
            }
            else
            {
                // Recomputes the remaining time on every call from the captured slot. Once Seconds
                // goes negative it calls UpdateView, which re-evaluates the slot and clears this
                // closure.
                _updateTimeAction = delegate
                {
                    Time remainingTime = slot.NextGenTime - GameManager.NetworkConnection.PrivateProfile.CurrentThinkTime;

                    if (remainingTime.Seconds < 0)
                    {
                        UpdateView();
                    }
                    else
                    {
                        Utils.SetText(gameObject, "CooldownText", GameEngine.Localization.GetTextForce("quests_window/daily_cooldown").Replace("%time%", Utils.FormatTime(remainingTime)));
                    }
                };

                // Runs once now so the cooldown text appears immediately rather than on the next
                // frame.
                _updateTimeAction();
            }
        }
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	    // Drives the cooldown countdown; does nothing when no countdown is active.
	    if (_updateTimeAction != null) _updateTimeAction();
	}
}

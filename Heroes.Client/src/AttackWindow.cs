/*
 * Builds the attack screen's actions and locks. Init binds the raid search, online battle,
 * training and arena buttons, and shows each panel's unlocked or locked bottom according to town
 * level and arena ownership. The raid search and the revenge in BattleLogElement use the same
 * shield check before calling GameModeSwitcher.FindEnemy. Child ratings windows report back
 * through Wnd_StateChangedEvent so that UpdateTexts can reread the bet. OnlineBattleLogic's
 * availability event switches between the find and join buttons.
 */
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using System;
using UnityEngine;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;

public class AttackWindow : Window
{
	public AttackWindow()
	{
		
	}
	
	public void Init()
	{
		// The lambda is the action bound to FindRaidButton, together with the enemy search price
		// that is also shown under RaidPrice below.
		Utils.ApplyItemSpendAction(gameObject, "FindRaidButton", Balance.CommonBalance.GetEnemySearchPrice(GameManager.NetworkConnection.PrivateProfile),
							     () => 
		{							                   
			// While the current think time is before the shield's deactivation time, the shield is
			// still up. The player must confirm with a yes before the search runs.
			if(GameManager.NetworkConnection.CurrentThinkTime <
			   Heroes.Common.NetworkFramework.Time.FromSeconds(GameManager.NetworkConnection.PrivateProfile.ShieldDeactivationTime))
			{
				GameManager.WindowManager.Create<YesNoMessageBox>("SystemWindows/YesNoMessageBox", (YesNoMessageBox msgBox) =>
				{
					msgBox.IsModal = true;
					msgBox.IsDeleteOnStop = true;
					msgBox.Run();
					msgBox.Layer = WindowLayers.SystemMessages;
					msgBox.Text = GameEngine.Localization.GetTextForce("ask_shield_still_active");
					msgBox.OnCloseEvent += delegate(bool yes)
					{
						if(yes)
						{
							// Revenge in BattleLogElement passes a battle log entry id here, while
							// a plain raid passes 0 and an empty completion callback.
							GameManager.GameModeSwitcher.FindEnemy(0, delegate {} );
							Stop();
						}
					};
				});
			}
			else
			{
				GameManager.GameModeSwitcher.FindEnemy(0, delegate {} );
				Stop();
			}
		});

		Utils.SetItemStorage(gameObject, "RaidPrice", Balance.CommonBalance.GetEnemySearchPrice(GameManager.NetworkConnection.PrivateProfile));
		
		// The find and join buttons share one action. The availability handler keeps exactly one
		// of them visible.
		Action onFindOnlineBattleClick = () =>
		{
			GameManager.GameModeSwitcher.GamePanel.OpenOnlineBattle(() =>
			{
				Stop();
			});
		};

		Utils.ApplyClickAction(gameObject, "FindOnlineBattleButton", onFindOnlineBattleClick);
		Utils.ApplyClickAction(gameObject, "JoinOnlineBattleButton", onFindOnlineBattleClick);

		Utils.ApplyClickAction(gameObject, "TrainButton", () =>
		{
			GameManager.WindowManager.Create<OnlineRatingsWindow>("Windows/OnlineRatingsWindow", (wnd) =>
			{
				wnd.IsDeleteOnStop = true;
				wnd.IsModal = true;
				wnd.Run();
				wnd.Init();
				wnd.ShowTrainingBattlePanel();
				RegisterLink(wnd);
				
				// Once the ratings window returns to Idle, the bet text here is reread from the
				// profile.
				wnd.StateChangedEvent += Wnd_StateChangedEvent;
			});
		});
		
		Utils.ApplyClickAction(gameObject, "OpenArenaButton", () =>
		{
			GameManager.WindowManager.Create<OnlineRatingsWindow>("Windows/OnlineRatingsWindow", (wnd) =>
			{
				wnd.IsDeleteOnStop = true;
				wnd.IsModal = true;
				wnd.Run();
				wnd.Init();
				RegisterLink(wnd);

				wnd.StateChangedEvent += Wnd_StateChangedEvent;
			});
		});

		// The raid unlocks when the home town level is at least RaidRequiredThLevel. For example,
		// with a required level of 5, a level 4 town shows BottomPanelLocked and hides
		// BottomPanel.
		bool raidAvailable = GameManager.NetworkConnection.PrivateProfile.MapManager.HomeTown.GetComponent<TypeLevelComponent>().BalanceData.Level >= Balance.CommonBalance.RaidRequiredThLevel;
		Utils.SetVisible(transform.FindRec("RaidPanel").gameObject, "BottomPanel", raidAvailable);
		Utils.SetVisible(transform.FindRec("RaidPanel").gameObject, "BottomPanelLocked", !raidAvailable);
		// The arena and training panels both depend on owning the arena with its zone.
		bool arenaAvailable = GameManager.NetworkConnection.PrivateProfile.MapManager.Arena.GetComponent<OwnerComponent>().IsMineWithZone();
        Utils.SetVisible(transform.FindRec("ArenaPanel").gameObject, "BottomPanel", arenaAvailable);
		Utils.SetVisible(transform.FindRec("ArenaPanel").gameObject, "BottomPanelLocked", !arenaAvailable);
        Utils.SetVisible(transform.FindRec("TrainPanel").gameObject, "BottomPanel", arenaAvailable);
        Utils.SetVisible(transform.FindRec("TrainPanel").gameObject, "BottomPanelLocked", !arenaAvailable);

		GameManager.NetworkConnection.OnlineBattleLogic.OnlineBattleAvailabilityEventReceived += OnlineBattleLogic_OnlineBattleAvailabilityEventReceived;

		UpdateTexts();
	}

	private void OnlineBattleLogic_OnlineBattleAvailabilityEventReceived(OnlineBattleAvailabilityEvent arg)
	{
		bool arenaAvailable = GameManager.NetworkConnection.PrivateProfile.MapManager.Arena.GetComponent<OwnerComponent>().IsMineWithZone();

		// Join shows only when other players are waiting and the arena is owned. For example, with
		// PlayersCount 3 and no arena, Find stays visible.
		bool joinButtonVisible = arg.PlayersCount > 0 && arenaAvailable;

		Utils.SetVisible(gameObject, "JoinOnlineBattleButton", joinButtonVisible);
		Utils.SetVisible(gameObject, "FindOnlineBattleButton", !joinButtonVisible);
	}

	private void Wnd_StateChangedEvent(WindowState oldState, WindowState newState)
	{
		if (newState == WindowState.Idle)
		{
			UpdateTexts();
		}
	}

	private void UpdateTexts()
	{
		// The stored bet tier is used as the id of a balance bet entry, and its Amount is shown
		// under Bet.
		int betTier = GameManager.NetworkConnection.PrivateProfile.OnlineBattlesBetTier;
		Utils.SetItemStorage(gameObject, "Bet", Balance.MapObjectsCommonBalance.GetOnlinePvpBetById(betTier).Amount);
	}
	
	protected override void OnUpdate()
	{
		base.OnUpdate();
	}
	
	protected override void OnInitialize()
	{
		base.OnInitialize();
	}
}

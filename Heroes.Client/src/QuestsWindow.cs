/*
 * Lists quests or achievements for one tag. For quests only, it also shows the daily quest slots
 * once the daily quests tutorial has started. SetTag destroys the current elements and
 * UpdateQuestList rebuilds _queue from balance data. This keeps only the level of each quest chain
 * that is due and highlights the next quest condition. When an element completes, its callback
 * removes it, adds the next level if that is due and rebuilds the list. After every addition,
 * Reposition sorts _queue by Edid and sets matching sibling indices.
 */
using Heroes.Common.Balance.Quests;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestsWindow : Window
{
	private QuestTag _currentTag;

	/// <summary>
	/// This is null until SetTag shows the daily quests panel.
	/// </summary>
	public List<GameObject> Slots
	{
		get
		{
			return _slots;
		}
	}

	private List<QuestElement> _queue = new List<QuestElement>();
	private List<GameObject> _slots;

	public QuestsWindow()
	{
	}

	public void Init(Heroes.Common.Balance.Quests.QuestTag tag)
	{
		SetTag(tag);

		if(tag == Heroes.Common.Balance.Quests.QuestTag.Achievement)
		{
			Utils.SetTextId(gameObject, "Title", "achievements");
		}
		else
		{
			Utils.SetTextId(gameObject, "Title", "quests");
		}

		Transform questsTab = transform.FindRec("Quests");
		if (questsTab != null)
		{
			Transform notifyRect = questsTab.FindRec("Notifier");
			if (notifyRect != null)
			{
				QuestsFinishedCountNotifier notifier = notifyRect.gameObject.AddComponent<QuestsFinishedCountNotifier>();
				List<Heroes.Common.Balance.Quests.QuestTag> tags = new List<Heroes.Common.Balance.Quests.QuestTag>();
				tags.Add(Heroes.Common.Balance.Quests.QuestTag.Quest);
				notifier.Init(tags);
			}
		}

		Transform achievementsTab = transform.FindRec("Achievements");
		if (achievementsTab != null)
		{
			Transform notifyRect = achievementsTab.FindRec("Notifier");
			if (notifyRect != null)
			{
				QuestsFinishedCountNotifier notifier = notifyRect.gameObject.AddComponent<QuestsFinishedCountNotifier>();
				List<Heroes.Common.Balance.Quests.QuestTag> tags = new List<Heroes.Common.Balance.Quests.QuestTag>();
				tags.Add(Heroes.Common.Balance.Quests.QuestTag.Achievement);
				notifier.Init(tags);
			}
		}
		
		// Canvases are updated first so that the condition element has its laid-out position when
		// the tutorial arrow is placed.
		if(GameManager.TutorialManager.ShouldShowQuestTutorial("tutorial_tutor_button"))
		{
			Canvas.ForceUpdateCanvases();

			foreach(QuestElement quest in _queue)
			{
				if(quest.Quest.GetEdid() == "tutor_1")
				{
					foreach(QuestConditionElement questCondition in quest.Conditions)
					{
						if(questCondition.QuestCondition.Edid == "T1_CollectGold")
						{
							GameManager.TutorialManager.ShowTutorial(new TutorDesc()
							{
								Obj = questCondition.gameObject,
								Message = GameEngine.Localization.GetTextForce("tutorial_tutor_button_inside"),
								Arrow = "L2",
								DistScale = -0.5f,
							});
							
							GameManager.TutorialManager.SetQuestTutorialShowed("tutorial_tutor_button");
							// The break leaves only the condition loop, and the outer loop goes on
							// over the remaining quests.
							break;
						}
					}
				}
				
			}
		}
	}

	private void SetTag(QuestTag tag)
	{
		_currentTag = tag;
		
		if(_currentTag == Heroes.Common.Balance.Quests.QuestTag.Quest)
		{
			// The daily slots appear only when the daily quests tutorial quest is Active, Finished
			// or Done.
			QuestState dailyQuestsTutorialState = Balance.QuestBalance.GetData("tutorial_daily_quests").GetState(GameManager.NetworkConnection.QuestExecutionContext);
			if(dailyQuestsTutorialState == QuestState.Active ||
			   dailyQuestsTutorialState == QuestState.Finished ||
			   dailyQuestsTutorialState == QuestState.Done)
			{
				_slots = new List<GameObject>();
				
				GameObject panel = Utils.SetVisible(gameObject, "DailyQuestsPanel", true);
				var manager = GameManager.NetworkConnection.PrivateProfile.DailyQuestManager;
				for (int i = 0; i < manager.Slots.Count; i++)
				{
					// Slot objects are named from 1, so slot index 0 uses "Slot1".
					GameObject slot = panel.transform.ForceFindRec("Slot" + (i + 1)).gameObject;
					slot.RequireComponent<DailyQuestElement>().Init(this, i);
					_slots.Add(slot);
				}
			}
			else
			{
				Utils.SetVisible(gameObject, "DailyQuestsPanel", false);
			}
		}
		else
		{
			Utils.SetVisible(gameObject, "DailyQuestsPanel", false);
		}
		
		// All existing elements are destroyed, so UpdateQuestList rebuilds the list from empty.
		foreach (QuestElement elem in _queue)
		{
			Utils.Destroy(elem.gameObject);
		}
		_queue.Clear();
		UpdateQuestList();
	}
	private void UpdateQuestList()
	{
		foreach (Quest quest in Balance.QuestBalance.Data)
		{
			if(quest.Tag != _currentTag)
				continue;
			
			QuestState state = quest.GetState(GameManager.NetworkConnection.QuestExecutionContext);
			
			bool shouldCreateElement = false;
			
			// An Active or Finished quest shows only if it has no previous level or that level is
			// Done. For example, level 2 stays hidden while level 1 is still Finished.
			if(state == QuestState.Active || state == QuestState.Finished)
			{
				Quest previousLevel = quest.GetSiblingLevel(-1);
				if(previousLevel != null &&
				   previousLevel.GetState(GameManager.NetworkConnection.QuestExecutionContext) != QuestState.Done)
				{
					shouldCreateElement = false;
				}
				else
				{
					shouldCreateElement = true;
				}
			}
			else if(state == QuestState.Done)
			{
				// A Done achievement stays listed only at the last level of its chain. A Done
				// quest is never listed.
				if (quest.Tag == QuestTag.Achievement)
				{
					Quest nextLevel = quest.GetSiblingLevel(+1);
					if (nextLevel == null)
					{
						shouldCreateElement = true;
					}
				}
			}
			
			if(shouldCreateElement)
			{
				// An existing element for the quest is reused, so a rebuild doesn't add
				// duplicates.
				QuestElement existingElem = _queue.Find((QuestElement elem) => { return elem.Quest == quest; } );
				if(existingElem == null)
				{
					CreateQueueElement(quest);
				}
				else
				{
					existingElem.Quest = quest;
				}
			}
		}
		
		// Show green frame
		QuestCondition nextQuestCondition = GameManager.GameModeSwitcher.GamePanel.GetNextQuestCondition().Condition;
		// The green frame marks the condition that the game panel reports as next, if it belongs
		// to a listed quest.
		if(nextQuestCondition != null)
		{
			foreach (QuestElement questElement in _queue)
			{
				if(questElement.Quest == nextQuestCondition.QuestLogic.Quest)
				{
					foreach(QuestConditionElement questCondition in questElement.Conditions)
					{
						if(questCondition.QuestCondition == nextQuestCondition)
						{
							Utils.HideSiblings(Utils.SetVisible(questCondition.gameObject, "Green", true));
							break;
						}
					}
					
					break;
				}
			}
		}
	}

	private void RemoveQueueElement(QuestElement elem)
	{
		// The next level is added before the rebuild, which then finds it already in _queue.
		Quest nextLevel = elem.Quest.GetSiblingLevel(+1);
		if(nextLevel != null)
		{
			QuestState state = nextLevel.GetState(GameManager.NetworkConnection.QuestExecutionContext);
			if(state == QuestState.Active || state == QuestState.Finished)
			{
				CreateQueueElement(nextLevel);
			}
		}
		
		_queue.Remove(elem);
		Destroy(elem.gameObject);
		UpdateQuestList();
	}
	
	private QuestElement CreateQueueElement(Quest quest)
	{
		GameObject obj = Utils.Instantiate(gameObject, quest.Tag == QuestTag.Achievement ? "AchievementPrefab" : "Prefab");
		
		QuestElement questElement = obj.AddComponent<QuestElement>();
		questElement.Init(this, quest, () =>
		{
			// The element removes itself through this callback.
			RemoveQueueElement(questElement);
		});
		_queue.Add(questElement);
		Reposition();
		
		return questElement;
	}
	
	/// <summary>
	/// States are compared in descending order; quests with equal states fall back to ascending
	/// Edid.
	/// </summary>
	public static int SortOrder(Quest left, Quest right)
	{
		int res;
		res = left.GetState(GameManager.NetworkConnection.QuestExecutionContext).CompareTo(right.GetState(GameManager.NetworkConnection.QuestExecutionContext));
		if (res != 0)
			return res * -1;
		return left.GetEdid().CompareTo(right.GetEdid());
	}
	
	private void Reposition()
	{
		if (_queue.Count == 0)
			return;

		// Sort
		if(_currentTag == Heroes.Common.Balance.Quests.QuestTag.Achievement)
		{
			_queue.Sort((left, right) =>
			{
				// Both tags sort by Edid with AlphanumComparer.
				return Heroes.Common.Tools.AlphanumComparer.Compare(left.Quest.GetEdid(), right.Quest.GetEdid());
			});
		}
		else
		{
			_queue.Sort((left, right) =>
			{
				return Heroes.Common.Tools.AlphanumComparer.Compare(left.Quest.GetEdid(), right.Quest.GetEdid());
			});
		}

		// Set Sibling Indices
		for (int i = 0; i < _queue.Count; i++)
		{
			// Sibling indices follow _queue order, so the on-screen order matches the sort.
			_queue[i].transform.SetSiblingIndex(i);
		}
	}
	
	protected override void OnInitialize()
	{
		base.OnInitialize();
	}
	
	public override void Run()
	{
		base.Run();
	}
}

using System;
using System.Collections.Generic;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Newtonsoft.Json;
using Heroes.Common.Tools.MessageBox;

namespace Heroes.Common.Balance.Quests
{
	/// <summary>
	/// quest logic class
	/// </summary>
	public class QuestLogic
	{
		//////////////////////////////////////////////////////////////////////////
		#region - json serialization

		/// <summary>
		/// quest activation condition
		/// </summary>
		[JsonProperty("activateCondition")]
		public QuestCondition ActivateCondition { get; set; }
		/// <summary>
		/// quest finish condition
		/// </summary>
		[JsonProperty("finishCondition")]
		public QuestCondition FinishCondition { get; set; }
		/// <summary>
		/// quest close condition
		/// </summary>
		[JsonProperty("closeCondition")]
		public QuestCondition CloseCondition { get; set; }
		/// <summary>
		/// execute condition once after quest closed
		/// </summary>
		[JsonProperty("onClosed")]
		public QuestCondition OnClosed { get; set; }
		/// <summary>
		/// quest default reward
		/// </summary>
		[JsonProperty("reward")]
		public ItemStorage Reward { get; set; }
		/// <summary>
		/// quest reward when buying premium account
		/// </summary>
		[JsonProperty("rewardIAPEdid")]
		public string RewardIAPEdid { get; set; }
		/// <summary>
		/// should quest auto close after reward picking or require "GOT IT!" button clicking
		/// </summary>
		[JsonProperty("autoClose")]
		public bool AutoClose { get; set; }

		/// <summary>
		/// last assigned generated id
		/// </summary>
		[JsonProperty("lastConditionId")]
		private int _lastConditionId;
		#endregion

		//////////////////////////////////////////////////////////////////////////
		#region - non serializable - in memory only data

		private bool _initializingActivateCondition = false;

		private Quest _quest;
		public Quest Quest { get { return _quest; } }

		#endregion

		//////////////////////////////////////////////////////////////////////////
		#region - code

		public void Initialize(Quest quest)
		{
			// Must be set before any Subscribe or GetReward call, since both read Quest.GetId().
			_quest = quest;
			// One set for all four condition trees, so ids are unique across the whole quest, not
			// just within one condition.
			HashSet<int> foundIds = new HashSet<int>();

			//initialize all conditions and generate id if id=0
			if (ActivateCondition != null)
			{
				// Subscribe reads this flag while ActivateCondition.Init runs. Subscriptions made
				// then pass messages even while the quest is not Active.
				_initializingActivateCondition = true;
				ActivateCondition.Init(this);
				// _lastConditionId is serialized, so generated ids persist and later generated ids
				// continue from it.
				ActivateCondition.GiveId(ref _lastConditionId, foundIds);
				_initializingActivateCondition = false;
			}
			if (FinishCondition != null)
			{
				FinishCondition.Init(this);
				FinishCondition.GiveId(ref _lastConditionId, foundIds);
			}
			if (CloseCondition != null)
			{
				CloseCondition.Init(this);
				CloseCondition.GiveId(ref _lastConditionId, foundIds);
			}
			if (OnClosed != null)
			{
				OnClosed.Init(this);
				OnClosed.GiveId(ref _lastConditionId, foundIds);
			}
		}

		public virtual void Initialize(IQuestExecutionContext context)
		{
		}

		/// <summary>
		/// callback when Quest.State changed
		/// </summary>
		/// <param name="context"></param>
		/// <param name="newState"></param>
		public virtual void ProcessStateChange(IQuestExecutionContext context, QuestState newState)
		{
			// Entering Active resets every condition, including OnClosed, so progress from an
			// earlier cycle does not carry over.
			if (newState == QuestState.Active)
			{
				//reset all conditions
				ResetConditions(context);
			}
			else if (newState == QuestState.Closed)
			{
				// The reward is granted before OnClosed runs. The context must supply a
				// PrivateProfile for this lookup.
				ItemStorage reward = GetReward(context);
				if (reward != null)
				{
					(context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile).Add("qst", reward);
				}

				//execute closed event
				if (OnClosed != null)
				{
					OnClosed.Execute(context);
				}
			}
		}

		private void ResetConditions(IQuestExecutionContext context)
		{
			if (ActivateCondition != null)
			{
				ActivateCondition.Reset(context);
			}
			if (FinishCondition != null)
			{
				FinishCondition.Reset(context);
			}
			if (CloseCondition != null)
			{
				CloseCondition.Reset(context);
			}
			if (OnClosed != null)
			{
				OnClosed.Reset(context);
			}
		}

		/// <summary>
		///  Can Close state be changed to Active again?
		/// </summary>
		/// <returns></returns>
		public virtual bool CanReactivate(IQuestExecutionContext context)
		{
			// By default a closed quest never becomes Active again; subclasses may override this.
			return false;
		}

		/// <summary>
		/// Should quest close automatically upon reward picking?
		/// </summary>
		public virtual bool IsAutoClose(IQuestExecutionContext context)
		{
			return AutoClose;
		}

		/// <summary>
		/// Can Finished quest change to Active state
		/// </summary>
		public virtual bool CanActivate(IQuestExecutionContext context)
		{
			// With no activate condition the quest can always activate.
			return ActivateCondition == null || ActivateCondition.Execute(context) == true;
		}

		/// <summary>
		/// Can Active quest change to Finished
		/// </summary>
		public virtual bool CanFinish(IQuestExecutionContext context)
		{
			return FinishCondition == null || FinishCondition.Execute(context) == true;
		}

		/// <summary>
		/// Quest reward
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public virtual ItemStorage GetReward(IQuestExecutionContext context)
		{
			// The per-player reward stored in quest state is cloned, so adding the balance Reward
			// leaves the stored one unchanged. With no stored reward, the shared balance object
			// itself is returned, not a copy.
			var data = context.GetQuestStateManager().GetStateObj(_quest.GetId());
			if (data != null && data.Reward != null)
			{
				var reward = data.Reward.Clone();
				if (Reward != null)
				{
					reward.Add(Reward);
				}
				return reward;
			}
			return Reward;
		}

		public string GetText(string postFix, Localization localization)
		{
			// The Edid part after the last underscore is read as the level. Example: "build_3"
			// gives level 3 and fallback key "quest_build_<postFix>". With no underscore,
			// separatorIndex is -1 and the whole Edid is parsed. In that case no fallback key is
			// tried. A non-numeric part leaves level at 0.
			int separatorIndex = Quest.GetEdid().LastIndexOf("_");
			string levelPart = Quest.GetEdid().Substring(separatorIndex + 1);
			int level = 0;
			int.TryParse(levelPart, out level);

			string fullEdidKey = "quest_" + Quest.GetEdid() + "_" + postFix;
			string text = localization.GetTextForce(fullEdidKey);
			if (!localization.IsTextValid(text) && separatorIndex >= 0)
			{
				string partEdidKey = "quest_" + Quest.GetEdid().Substring(0, separatorIndex) + "_" + postFix;
				string s = localization.GetTextForce(partEdidKey);
				if (localization.IsTextValid(s))
				{
					text = s;
				}
			}

			// The placeholder is replaced in whichever text was chosen, including the fallback.
			return text.Replace("%level%", level.ToString());
		}

		/// <summary>
		/// Quest rewritable title text property
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public virtual string GetTitleText(IQuestExecutionContext context, Localization localization)
		{
			return GetText("title", localization);
		}

		/// <summary>
		/// Quest rewritable description text property
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public virtual string GetDescriptionText(IQuestExecutionContext context, Localization localization)
		{
			string s = GetText("desc", localization);

			// Without a finish condition the description gets no condition substitutes at all.
			if (FinishCondition != null)
			{
				if (!localization.IsTextValid(s))
				{
					//description not found then use condition as description
					string conditionText = FinishCondition.GetDescriptionText(context, localization);
					if (localization.IsTextValid(conditionText))
					{
						s = conditionText;
					}
				}

				// Substitutes are applied even when the quest's own description was found, so
				// quest texts may use the condition's placeholders.
				Dictionary<string, string> subst = new Dictionary<string, string>();
				FinishCondition.GetTextSubstitutes(context, localization, subst);
				foreach (var pair in subst)
				{
					s = s.Replace(pair.Key, pair.Value);
				}
			}
			return s;
		}

		/// <summary>
		/// Progress text representation
		/// </summary>
		/// <param name="context"></param>
		/// <param name="localization"></param>
		/// <returns></returns>
		public virtual string GetProgressText(IQuestExecutionContext context, Localization localization)
		{
			if (FinishCondition != null)
			{
				return FinishCondition.GetProgressText(context, localization);
			}
			return string.Empty;
		}

		/// <summary>
		/// Progress value in range 0..1
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public virtual float GetProgressValue(IQuestExecutionContext context)
		{
			if (FinishCondition != null)
			{
				return FinishCondition.GetProgressValue(context);
			}
			return 0;
		}

		public Heroes.Common.Tools.MessageBox.ISubscription Subscribe<TMessage>(Action<IQuestExecutionContext, TMessage> onMsg)
		{
			// Captured when the subscription is made, because the flag is cleared once
			// ActivateCondition initialization ends.
			bool dontCheckActiveState = _initializingActivateCondition;
			return Balance.Instance.Subscribe<TMessage>((context, msg) =>
			{
				// Handlers subscribed outside that window run only while this quest is Active.
				if (dontCheckActiveState || context.GetQuestStateManager().GetState(Quest.GetId()) == QuestState.Active)
				{
					onMsg(context, msg);
				}
			});
		}
		#endregion
	}
}

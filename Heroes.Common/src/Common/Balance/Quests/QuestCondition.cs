/*
 * Base class for quest conditions read from JSON. QuestLogic binds each condition with Init and
 * numbers it with GiveId; subclasses implement Execute and may override reset, progress and text
 * substitution. Title and description text are looked up in localization by Edid first, then by
 * the concrete type name. Each key returned by GetTextSubstitutes is then replaced by its value
 * throughout the text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using log4net;

namespace Heroes.Common.Balance.Quests
{
	/// <summary>
	/// quest condition class
	/// </summary>
	public abstract class QuestCondition
	{
		public static readonly ILog log = LogManager.GetLogger(typeof(QuestCondition));

		//////////////////////////////////////////////////////////////////////////
		#region - json serialization

		/// <summary>
		/// quest condition id
		/// </summary>
		[JsonProperty("id")]
		public int Id { get; set; }
		/// <summary>
		/// quest condition edid
		/// </summary>
		[JsonProperty("edid")]
		public string Edid { get; set; }
		#endregion

		//////////////////////////////////////////////////////////////////////////
		#region - non serializable - in memory only data

		private QuestLogic _questLogic;
		/// <summary>
		/// parent quest logic
		/// </summary>
		public QuestLogic QuestLogic { get { return _questLogic; } }
		#endregion

		//////////////////////////////////////////////////////////////////////////
		#region - code

		public abstract bool Execute(IQuestExecutionContext context);

		public virtual void Init(QuestLogic questLogic)
		{
			_questLogic = questLogic;
		}

		/// <summary>
		/// By default, reset keeps no state.
		/// </summary>
		public virtual void Reset(IQuestExecutionContext context)
		{
		}

		/// <summary>
		/// assign id for condition, 'lastId' - last assigned id, every new generated id should increment it
		/// </summary>
		/// <param name="lastId"></param>
		/// <param name="foundIds"></param>
		public virtual void GiveId(ref int lastId, HashSet<int> foundIds)
		{
			// A duplicate id is reset to zero, so a fresh id is generated below.
			if (foundIds.Contains(Id))
			{
				log.Warn("condition id duplication");
				Id = 0;
			}

			if (Id == 0)
			{
				// Example: lastId 3 and Id 0 give Id 4, and lastId becomes 4.
				Id = ++lastId;
			}
			// Keeps lastId at the highest id seen, so later generated ids cannot collide. Example:
			// Id 7 with lastId 4 sets lastId to 7.
			if (Id > lastId)
			{
				lastId = Id;
			}

			// Recorded so that a later condition with the same id is caught as a duplicate.
			foundIds.Add(Id);
		}

		public virtual void GetTextSubstitutes(IQuestExecutionContext context, Localization localization, Dictionary<string, string> substitutes)
		{
		}
		public string GetTitleText(IQuestExecutionContext context, Localization localization)
		{
			string s = GetText(localization, "title");
			Dictionary<string, string> subst = new Dictionary<string, string>();
			// The substitutes are rebuilt on every call, so the text reflects the current context
			// state.
			GetTextSubstitutes(context, localization, subst);
			foreach (var pair in subst)
			{
				// Every occurrence of each key is replaced, in dictionary enumeration order.
				s = s.Replace(pair.Key, pair.Value);
			}
			return s;
		}

		public string GetDescriptionText(IQuestExecutionContext context, Localization localization)
		{
			string s = GetText(localization, "desc");
			Dictionary<string, string> subst = new Dictionary<string, string>();
			GetTextSubstitutes(context, localization, subst);
			foreach (var pair in subst)
			{
				s = s.Replace(pair.Key, pair.Value);
			}
			return s;
		}

		private string GetText(Localization localization, string postfix)
		{
			// The postfix "title" becomes "_title"; an empty postfix adds nothing.
			if (!string.IsNullOrEmpty(postfix))
			{
				postfix = "_" + postfix;
			}

			string text = "";

			if (!string.IsNullOrEmpty(Edid))
			{
				// Example: Edid "kill" with postfix "title" gives the key "condition_kill_title".
				text = localization.GetTextForce("condition_" + Edid + postfix);
			}

			// Falls back to a key built from the concrete class name when the Edid key gives no
			// valid text.
			if (!localization.IsTextValid(text))
			{
				 text = localization.GetTextForce("condition_" + GetType().Name + postfix);
			}

			return text;
		}

		public virtual string GetProgressText(IQuestExecutionContext context, Localization localization)
		{
			// By default there is no progress text and the progress value is 0.
			return string.Empty;
		}

		public virtual float GetProgressValue(IQuestExecutionContext context)
		{
			return 0;
		}

		#endregion
	}
}

/*
 * Holds one game event's balance record read from JSON: identity, schedule, score counter, group
 * selector and rewards. After deserialization, the score rewards are sorted by threshold, and a
 * group selector is created if the JSON had none and then bound to this event. Score reaches the
 * event through AddScore. AddScore takes the PrivateProfile from the context and passes the score,
 * under the player's group, to the profile's system context.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Heroes.Common.Balance.GameEvents
{
	/// <summary>
	/// game event data holder
	/// </summary>
	public class GameEventData : IGenericBalanceData, IBalanceData, IScoreReciever
	{
		#region serializable
		[JsonProperty("edid")] public string Edid { get; set; }
		[JsonProperty("id")] public int Id { get; set; }
		[JsonProperty("disabled")] public bool Disabled { get; set; }
		[JsonProperty("shouldSpawnNewEvents")] public bool ShouldSpawnNewEvents { get; set; }

		[JsonProperty("textName")] public string TextName { get; set; }
		[JsonProperty("imageName")] public string ImageName { get; set; }

		/// <summary>
		/// Read through IsoDateTimeConverter, so the JSON carries an ISO 8601 date string.
		/// </summary>
		[JsonProperty("startDate")][JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))] public DateTime StartDate{ get; set; }
		[JsonProperty("duration")] public TimeSpan Duration { get; set; }
		[JsonProperty("repeatDuration")] public TimeSpan RepeatDuration { get; set; }

		[JsonProperty("scoreCounter")] public ScoreCounter ScoreCounter { get; set; }
		[JsonProperty("groupSelector")] public GroupSelector GroupSelector { get; set; }

		[JsonProperty("rewardsByPlace")] public List<ItemStorage> RewardsByPlace { get; set; } //take reward by place
		/// <summary>
		/// Each pair is a score threshold and its reward; OnDeserialized sorts the list ascending
		/// by threshold.
		/// </summary>
		[JsonProperty("rewardsByScore")] public List<KeyValuePair<long, ItemStorage>> RewardsByScore { get; set; } //take reward by score

		#endregion

		#region IGenericBalanceData implementation
		public string GetEdid()
		{
			return Edid;
		}

		public int GetId()
		{
			return Id;
		}

		public void SetId(int id)
		{
			Id = id;
		}

		public void SetEdid(string edid)
		{
			Edid = edid;
		}

		public void FillSampleData()
		{
			// Only the Edid is filled; all other fields keep their defaults.
			Edid = "test_event";
		}
		#endregion

		#region IScoreReciever implementation
		public void AddScore(IQuestExecutionContext context, int score)
		{
			// Precondition: the context's custom data for PrivateProfile must be a PrivateProfile.
			var profile = context.GetCustomData(typeof(PrivateProfile)) as PrivateProfile;
			// When the profile has no system context, the score is dropped.
			if (profile.SystemContext != null)
			{
				// The base GroupSelector returns null here, so the score goes to no named group.
				string playerGroup = GroupSelector.GetPlayerGroup( context);
				profile.SystemContext.AddScoreToGameEvent(this, playerGroup, score);
			}
		}
		#endregion

		[OnDeserialized]
		public void OnDeserialized(StreamingContext context)
		{
			if (RewardsByScore != null)
			{
				// Sorts ascending by threshold; for example, keys 500, 100, 250 become 100, 250,
				// 500.
				RewardsByScore.Sort((l, r) => l.Key.CompareTo(r.Key));
			}
			// Created here when the JSON omitted it, so AddScore and GetGroups always find a
			// selector. It must exist before Initialize binds it.
			if (GroupSelector == null)
			{
				GroupSelector = new GroupSelector();
			}
			GroupSelector.Initialize(this);
		}
	}
}

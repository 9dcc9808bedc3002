/*
 * Outcome of a finished battle: both sides' results, loot, winner, duration, turn count and quest
 * messages, with lookups by player id.
 */
using System.Collections.Generic;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game.Map;
using Heroes.Common.Operations;
using Heroes.Common.Game.QuestConditions.QuestMessages;

namespace Heroes.Common.Game.Battle
{
	public struct BattleResults
	{
		public BattleResultsPlayer Attacker;
		public BattleResultsPlayer Defender;
		public ItemStorage GrabbedLoot;
		public ItemStorage RewardLoot;
		public long WinnerPlayerId;
		public int BattleDuration;
		public int BattleTurnsCount;
		public List<IQuestMessage> QuestMessages;

		/// <summary>
		/// Any id other than the attacker's, including an unknown one, yields Defender.
		/// </summary>
		public BattleResultsPlayer FindByPlayerId (long id)
		{
			if (id == Attacker.PlayerId)
				return Attacker;
			return Defender;
		}

		/// <summary>
		/// Any id other than the defender's, including an unknown one, yields Defender.
		/// </summary>
		public BattleResultsPlayer FindEnemyForPlayer (long id)
		{
			if (id == Defender.PlayerId)
				return Attacker;
			return Defender;
		}
	}
}

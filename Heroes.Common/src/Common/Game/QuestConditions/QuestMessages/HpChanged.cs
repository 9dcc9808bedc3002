using Heroes.Common.Balance;

namespace Heroes.Common.Game.QuestConditions.QuestMessages
{
	/// <summary>
	/// One hit (or heal) of a unit in a battle, added by DamageData.Apply to the battle's quest
	/// messages. HpAfter at or below zero with HpBefore above it is a kill.
	/// </summary>
	public class HpChanged : IQuestMessage
	{
		/// <summary>
		/// the player whose unit (or buff) dealt the change
		/// </summary>
		public long SrcPlayerId { get; set; }

		/// <summary>
		/// the player whose unit was hit
		/// </summary>
		public long DestPlayerId { get; set; }

		public UnitBalanceData SrcUnit { get; set; }

		public UnitBalanceData DestUnit { get; set; }

		public int HpBefore { get; set; }

		public int HpAfter { get; set; }
	}
}

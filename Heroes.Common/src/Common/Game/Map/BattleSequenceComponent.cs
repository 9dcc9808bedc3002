/*
 * Runs a sequence of PvE battles for a map object, where the battle list comes from the balance
 * data of the object's type at a given level. On the first battle, StartBattle moves the player's
 * raid army into StoredArmy, keeps a clone as InitialArmy and empties the raid component. Each
 * battle's results write the surviving troops back into StoredArmy. A win marks that battle's
 * state completed and advances _battleId, and winning the last battle calls ExitFromSequence,
 * which hands the army back and resets the sequence. Per-level, per-battle state lives in _state,
 * and BattleSequenceChanged is raised with the level after every result.
 */
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.NetworkFramework;
using Newtonsoft.Json;
using System;
using Component = Heroes.Common.NetworkFramework.Component;
using Time = Heroes.Common.NetworkFramework.Time;

namespace Heroes.Common.Game.Map
{
	/// <summary>
	/// Progress of one battle: whether it was won, and the items in RewardStolen, which StartBattle
	/// subtracts from that battle's reward.
	/// </summary>
	public class BattleSequenceState
	{
		[JsonProperty( "isCompleted" )] public bool IsCompleted { get; set; }
		[JsonProperty( "rewardStolen" )] public ItemStorage RewardStolen { get; set; }
	}

	public class BattleSequenceComponent : Component
	{
		[JsonProperty( "battleId" )] private int _battleId;
		/// <summary>
		/// Indexed first by zero-based level, then by battle id; GetBattleState reaches entries for
		/// levels and battles not seen before.
		/// </summary>
		[JsonProperty( "state" )] private List<List<BattleSequenceState>> _state = new List<List<BattleSequenceState>>();

		[JsonProperty( "storedArmy" )]
		public ArmySquad StoredArmy { get; private set; }

		[JsonProperty( "initialArmy" )]
		public ArmySquad InitialArmy { get; private set; }

		/// <summary>
		/// Created on the first subscription only, so it stays null while nobody listens.
		/// </summary>
		private WeakEvent<int> _battleSequenceChanged;

		public event WeakEvent<int>.EventDelegate BattleSequenceChanged
		{
			add
			{
				if( _battleSequenceChanged == null )
					_battleSequenceChanged = new WeakEvent<int>();
				_battleSequenceChanged.Add( value );
			}
			remove
			{
				_battleSequenceChanged.Remove( value );
			}
		}

		public int CurrentLevel
		{
			get
			{
				// Balance levels are one-based, so balance level 3 gives CurrentLevel 2; GetBattle
				// and GetTotalBattles add 1 back.
				return NetObject.GetComponent<TypeLevelComponent>().BalanceData.Level - 1;
			}
		}

		public int CurrentBattleId
		{
			get
			{
				return _battleId;
			}
		}

		public int TotalLevels
		{
			get
			{
				MapObjectData data = NetObject.GetComponent<TypeLevelComponent>().BalanceData;
				return Balance.Balance.MapObjectsCommonBalance.GetMaxLevel( data.Type ).Level;
			}
		}

		public BattleInSequence GetBattle( int level, int battleId )
		{
			MapObjectData data = NetObject.GetComponent<TypeLevelComponent>().BalanceData;
			// level + 1 turns the zero-based level back into the balance level; if that level has
			// no sequence, or battleId is past its end, the result is null.
			data = Balance.Balance.MapObjectsCommonBalance.GetData( data.Type, level + 1 );
			return
				data.BattleSequence == null || battleId >= data.BattleSequence.Count ? null : data.BattleSequence[ battleId ];
		}

		public int GetTotalBattles( int level )
		{
			MapObjectData data = NetObject.GetComponent<TypeLevelComponent>().BalanceData;
			data = Balance.Balance.MapObjectsCommonBalance.GetData( data.Type, level + 1 );
			return data.BattleSequence.Count;
		}

		public BattleSequenceState GetBattleState( int level, int battle )
		{
			// EnsureElement runs before each index, so a level or battle asked for the first time
			// can be indexed; a missing RewardStolen is filled with an empty storage so callers
			// can always subtract from it.
			_state.EnsureElement( level );
			List<BattleSequenceState> row = _state[ level ];
			row.EnsureElement( battle );
			BattleSequenceState state = row[ battle ];
			if( state.RewardStolen == null )
				state.RewardStolen = new ItemStorage();
			return state;
		}

		public void StartBattle( IGameContext context, int level, Action<Battle.BattleResults> onResults )
		{
			// The raid army is taken only when no battle has been fought and no army is held, so a
			// sequence already in progress keeps its StoredArmy.
			if( _battleId == 0 && StoredArmy == null )
			{
				Map map = NetObject.Manager.UserData as Map;
				StoredArmy = map.UserProfile.GetArmy<RaidArmyComponent>();
				InitialArmy = StoredArmy.Clone();
				// The raid component gets an empty squad, so during the sequence the army exists
				// only in StoredArmy.
				map.UserProfile.GetArmyComponent<RaidArmyComponent>().ArmyContainer = new ArmySquad();
			}

			BattleInSequence battle = GetBattle( level, CurrentBattleId );
			BattleSequenceState battleState = GetBattleState( level, CurrentBattleId );

			ItemStorage reward = new ItemStorage();
			reward.Add( battle.Reward );
			// Example: a reward of 100 of an item, with 30 recorded as stolen, gives a battle
			// reward of 70.
			reward.Subtract( battleState.RewardStolen );

			// The stored army (held by an army component of its own) fights the battle's army; a win
			// completes the battle and moves on to the next, and the last one ends the sequence.
			RaidArmyComponent army = new RaidArmyComponent { ArmyContainer = StoredArmy };
			context.StartPveBattle( -1, CurrentBattleId, army, new ArmySquad( battle.Army ), new ItemStorage(), reward, 0,
				results =>
				{
					// Losses are applied to the temporary component, and its container then
					// replaces StoredArmy, so the next battle starts with the survivors.
					ArmyHelper.ApplyLosses( context.GetPrivateProfile(), army, results.Attacker.ArmyAfter );
					StoredArmy = army.ArmyContainer;
					if( results.WinnerPlayerId == results.Attacker.PlayerId )
					{
						battleState.IsCompleted = true;
						// Pre-increment: with 3 battles, winning battle id 2 makes _battleId 3,
						// which equals the total, so the sequence exits and _battleId returns to
						// 0.
						if( ++_battleId == GetTotalBattles( level ) )
							ExitFromSequence();
					}
					if( _battleSequenceChanged != null )
						_battleSequenceChanged.Raise( level );
					// onResults runs after the state and the event have been updated, so it sees
					// the new _battleId.
					onResults( results );
				} );
		}

		public void ExitFromSequence()
		{
			Map map = NetObject.Manager.UserData as Map;
			if( StoredArmy != null )
			{
				// The stored army goes back only if the raid component is still empty; otherwise
				// the stored army is dropped and not merged.
				if( map.UserProfile.GetArmy<RaidArmyComponent>().IsEmpty() )
					map.UserProfile.GetArmyComponent<RaidArmyComponent>().ArmyContainer = StoredArmy;

				StoredArmy = null;
			}

			InitialArmy = null;

			_battleId = 0;
		}

		public void RestoreArmy()
		{
			// InitialArmy must not be null here; ExitFromSequence clears it.
			StoredArmy = InitialArmy.Clone();
		}

		public override void Activate()
		{
			base.Activate();
		}

		public override void Think( Time time )
		{
			base.Think( time );
		}
	}
}

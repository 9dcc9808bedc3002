/*
 * Builds, checks and summarises armies made of numbered cells, each holding an item and a count.
 * The Validate methods throw on the first broken rule, and the IsArmyValid and CanMoveUnit
 * wrappers turn that into a bool; ValidateMoveUnit trial-runs a move on the live containers and
 * then puts both cells back. Battle helpers derive losses, experience and coarse size buckets from
 * squads. generateArmy fills a fresh squad through a weighted TemplateList whose templates share
 * one ArmyParams and each place a unit via TrySetToArmy, which undoes any placement that fails
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Balance;
using MathLib;
namespace Heroes.Common.Game.Map
{
	public class ArmyHelper
	{
		public class ArmyIsEmptyException : Exception
		{
		}
		public class ArmyIsOversizedException : Exception
		{
		}
		/// <summary>
		/// Shared state for one generation run: Army supplies capacity and placement rules, Squad
		/// is the squad being filled, Units is the pool to draw from, and the order of
		/// ShuffledCells decides which free cell each filter finds first.
		/// </summary>
		public class ArmyParams
		{
			public IArmy Army;
			public ArmySquad Squad;
			public List<UnitBalanceData> Units;
			public List<ArmySlotsBalance.Data> ShuffledCells;
		}
		/// <summary>
		/// Weighted choice among child templates that falls back to the others when the chosen one
		/// fails.
		/// </summary>
		public class TemplateList : ITemplate
		{
			private List<KeyValuePair<int, ITemplate>> _templates = new List<KeyValuePair<int, ITemplate>>();
			private int _weightSum;
			public void AddTemplate(int weight, ITemplate template)
			{
				_templates.Add(new KeyValuePair<int, ITemplate>(weight, template));
				_weightSum += weight;
			}
			/// <summary>
			/// Rolls in [0, remainingWeight) and walks the running sum of weights. With weights 100
			/// and 200, a roll of 150 skips the first (0+100 is not above 150) and picks the
			/// second. If the pick fails, its weight leaves the pool and the next roll covers only
			/// [0,100). An empty list counts as success; false means every candidate failed.
			/// </summary>
			public bool Apply(ArmyParams armyParams)
			{
				if (_templates.Count == 0)
				{
					return true;
				}
				List<KeyValuePair<int, ITemplate>> candidates = new List<KeyValuePair<int, ITemplate>>(_templates);
				int remainingWeight = _weightSum;
				while (candidates.Count > 0)
				{
					bool picked = false;
					int roll = MathLib.Random.Global.Next(remainingWeight);
					int accumulated = 0;
					for (int i = 0; i < candidates.Count; i++)
					{
						if (accumulated + candidates[i].Key > roll)
						{
							picked = true;
							if (candidates[i].Value.Apply(armyParams))
							{
								return true;
							}
							remainingWeight -= candidates[i].Key;
							candidates.RemoveAt(i);
							break;
						}
						accumulated += candidates[i].Key;
					}
					if (!picked)
					{
						throw new Exception("alg error");
					}
				}
				return false;
			}
		}
		/// <summary>
		/// Runs its own step and, only if that succeeds, its child list. With no children added,
		/// the child list returns true, so the result is just the step's.
		/// </summary>
		public class Template : ITemplate
		{
			private Func<ArmyParams, bool> _applyFn;
			private TemplateList _list = new TemplateList();
			public Template(Func<ArmyParams, bool> apply)
			{
				_applyFn = apply;
			}
			public void Add(int weight, ITemplate template)
			{
				_list.AddTemplate(weight, template);
			}
			public bool Apply(ArmyParams armyParams)
			{
				return _applyFn(armyParams) && _list.Apply(armyParams);
			}
		}
		public interface ITemplate
		{
			bool Apply(ArmyParams armyParams);
		}
		/// <summary>
		/// These equal int.MaxValue and one less, so both sit above any real unit count and differ
		/// from each other.
		/// </summary>
		public const int UnlimitedUnits = 2147483647;
		public const int NotAvailableUnits = 2147483646;
		/// <summary>
		/// Any exception thrown during validation, whatever its kind, is reported as invalid.
		/// </summary>
		public static bool IsArmyValid(IArmy originalArmy, ArmyContainerBase newArmy)
		{
			try
			{
				ValidateArmy(originalArmy, newArmy);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		public static bool CanMoveUnit(IArmy srcArmy, int srcCellId, IArmy destArmy, int destCellId, int count)
		{
			try
			{
				ValidateMoveUnit(srcArmy, srcCellId, destArmy, destCellId, count);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// A unit whose only allowed target is a fortification may sit only in a hero army.
		/// </summary>
		public static bool CanPlaceUnitInArmy(IArmy army, Unit unit)
		{
			if (unit.BalanceData.AllowedTargets.Length == 1 && unit.BalanceData.AllowedTargets[0].UnitType == UnitType.Fortification && army.GetArmyType() != ArmyType.Hero)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Reserves skip every check. The size check throws only when the new army is at least as
		/// large as the current container and also over capacity. With current size 12, capacity 10
		/// and new size 11, nothing is thrown, because a change that shrinks an oversized army is
		/// allowed. Each occupied cell is then checked in turn for slot capacity, the slot type the
		/// balance gives that cell index, hero-only fortification targets and fort-only
		/// fortification cells.
		/// </summary>
		public static void ValidateArmy(IArmy originalArmy, ArmyContainerBase newArmy)
		{
			if (originalArmy.GetArmyContainer() is ArmyReserve)
			{
				return;
			}
			if (GetArmySize(newArmy) >= GetArmySize(originalArmy.GetArmyContainer()) && GetArmySize(newArmy) > originalArmy.GetArmyCapacity())
			{
				throw new Exception("army size overflow by Balance.ArmySlotType.Small");
			}
			for (int i = 0; i < newArmy.CellsCount; i++)
			{
				BuildQueueElem cellData = newArmy.GetCellData(i);
				Unit unit = cellData.Item as Unit;
				if (!(unit == null) && cellData.Count > 0)
				{
					if (cellData.Count > originalArmy.GetSlotCapacity())
					{
						throw new Exception("slot capacity overflow");
					}
					ArmySlotsBalance.Data slotData = Balance.Balance.ArmySlotsBalance.GetData(i);
					if (slotData.Type != unit.BalanceData.SlotType)
					{
						throw new Exception("army slot type mismatch");
					}
					if (!CanPlaceUnitInArmy(originalArmy, unit))
					{
						throw new Exception("fortification only targettable units allowed only in hero army");
					}
					if (slotData.Type == ArmySlotType.Fortification && originalArmy.GetArmyType() != ArmyType.Fort)
					{
						throw new Exception("fortification cell can be used only in fort army");
					}
				}
			}
		}
		/// <summary>
		/// Handles three cases. Reserve to squad overwrites the destination cell with the source
		/// item and the given count and leaves the reserve untouched. Squad to squad on different
		/// cells swaps the two cells. Squad to reserve empties the source cell. Any other pairing,
		/// or a squad move within one cell, changes nothing, and count is used only in the first
		/// case.
		/// </summary>
		public static void MoveUnit(IArmyContainer srcArmy, int srcCellId, IArmyContainer destArmy, int destCellId, int count)
		{
			BuildQueueElem srcCell = srcArmy.GetCellData(srcCellId);
			BuildQueueElem destCell = destArmy.GetCellData(destCellId);
			if (destArmy is ArmySquad && srcArmy is ArmyReserve)
			{
				destArmy.SetCellData(destCellId, new BuildQueueElem
				{
					Item = srcCell.Item,
					Count = count
				});
				return;
			}
			if (destArmy is ArmySquad && srcArmy is ArmySquad && srcCellId != destCellId)
			{
				srcArmy.SetCellData(srcCellId, destCell);
				destArmy.SetCellData(destCellId, srcCell);
			}
			else if (destArmy is ArmyReserve && srcArmy is ArmySquad)
			{
				srcArmy.SetCellData(srcCellId, default(BuildQueueElem));
			}
		}
		/// <summary>
		/// Applies the move and snapshots both containers as clones. It then restores the cells
		/// before validating, so ValidateArmy compares each clone with the pre-move container. The
		/// second MoveUnit is also undone by the finally block, so both containers end as they
		/// began and a failure shows only as an exception.
		/// </summary>
		public static void ValidateMoveUnit(IArmy srcArmy, int srcCellId, IArmy destArmy, int destCellId, int count)
		{
			BuildQueueElem srcBackup = srcArmy.GetArmyContainer().GetCellData(srcCellId);
			BuildQueueElem destBackup = destArmy.GetArmyContainer().GetCellData(destCellId);
			try
			{
				MoveUnit(srcArmy.GetArmyContainer(), srcCellId, destArmy.GetArmyContainer(), destCellId, count);
				ArmyContainerBase newSrcArmy = srcArmy.GetArmyContainer().Clone();
				ArmyContainerBase newDestArmy = destArmy.GetArmyContainer().Clone();
				srcArmy.GetArmyContainer().SetCellData(srcCellId, srcBackup);
				destArmy.GetArmyContainer().SetCellData(destCellId, destBackup);
				ValidateArmy(srcArmy, newSrcArmy);
				ValidateArmy(destArmy, newDestArmy);
				MoveUnit(srcArmy.GetArmyContainer(), srcCellId, destArmy.GetArmyContainer(), destCellId, count);
			}
			finally
			{
				srcArmy.GetArmyContainer().SetCellData(srcCellId, srcBackup);
				destArmy.GetArmyContainer().SetCellData(destCellId, destBackup);
			}
		}
		/// <summary>
		/// Size is the sum of count times unit size over cells holding a Unit. For example, 3 units
		/// of size 1 and 2 of size 2 give 7.
		/// </summary>
		public static int GetArmySize(ArmyContainerBase army)
		{
			int size = 0;
			for (int i = 0; i < army.CellsCount; i++)
			{
				Balance.Balance.ArmySlotsBalance.GetData(i);
				BuildQueueElem cellData = army.GetCellData(i);
				Unit unit = cellData.Item as Unit;
				if (!(unit == null) && cellData.Count > 0)
				{
					size += cellData.Count * unit.BalanceData.Size;
				}
			}
			return size;
		}
		/// <summary>
		/// Counts occupied cells of UnitType.Unit, not individual units. Cells with 3 swordsmen and
		/// 1 archer give 2.
		/// </summary>
		public static int GetAvailableUnitsForBattle(ArmyContainerBase army)
		{
			int count = 0;
			for (int i = 0; i < army.CellsCount; i++)
			{
				BuildQueueElem cellData = army.GetCellData(i);
				Unit unit = cellData.Item as Unit;
				if (!(unit == null) && unit.BalanceData.UnitType == UnitType.Unit && cellData.Count > 0)
				{
					count++;
				}
			}
			return count;
		}
		/// <summary>
		/// Emptiness is checked first, so an army with no battle units reports empty before any
		/// size check.
		/// </summary>
		public static void ValidateUseArmy(IArmy army)
		{
			if (GetAvailableUnitsForBattle(army.GetArmyContainer()) == 0)
			{
				throw new ArmyIsEmptyException();
			}
			if (GetArmySize(army.GetArmyContainer()) > army.GetArmyCapacity())
			{
				throw new ArmyIsOversizedException();
			}
		}
		/// <summary>
		/// Empties every cell holding a fortification unit and leaves the other cells in place.
		/// </summary>
		public static void RemoveFortifications(ArmySquad enemyArmy)
		{
			for (int i = 0; i < enemyArmy.CellsCount; i++)
			{
				BuildQueueElem cellData = enemyArmy.GetCellData(i);
				if (cellData.Count > 0 && cellData.Item is Unit && ((Unit)cellData.Item).BalanceData.UnitType == UnitType.Fortification)
				{
					enemyArmy.SetCellData(i, default(BuildQueueElem));
				}
			}
		}
		/// <summary>
		/// Adds up each item's count over all cells before, then subtracts its counts after. For
		/// example, 3+2 archers before and 1 after leave 4 lost. Items that grew or appear only
		/// after end at zero or below and are dropped. Losses fill reserve cells from 0 in
		/// dictionary enumeration order, and spells used with positive counts follow them.
		/// </summary>
		public static ArmyReserve ComputeLosts(ArmySquad before, ArmySquad after, List<KeyValuePair<Unit, int>> spellsUsed)
		{
			Dictionary<Item, int> counts = new Dictionary<Item, int>();
			for (int i = 0; i < before.CellsCount; i++)
			{
				BuildQueueElem beforeCell = before.GetCellData(i);
				if (beforeCell.Count != 0)
				{
					int beforeCount = 0;
					counts.TryGetValue(beforeCell.Item, out beforeCount);
					counts[beforeCell.Item] = beforeCount + beforeCell.Count;
				}
			}
			for (int j = 0; j < after.CellsCount; j++)
			{
				BuildQueueElem afterCell = after.GetCellData(j);
				if (afterCell.Count != 0)
				{
					int afterCount = 0;
					counts.TryGetValue(afterCell.Item, out afterCount);
					counts[afterCell.Item] = afterCount - afterCell.Count;
				}
			}
			ArmyReserve armyReserve = new ArmyReserve();
			int cellId = 0;
			foreach (KeyValuePair<Item, int> lost in counts)
			{
				if (lost.Value > 0)
				{
					armyReserve.SetCellData(cellId, new BuildQueueElem
					{
						Item = lost.Key,
						Count = lost.Value
					});
					cellId++;
				}
			}
			foreach (KeyValuePair<Unit, int> spell in spellsUsed)
			{
				if (spell.Value > 0)
				{
					armyReserve.SetCellData(cellId, new BuildQueueElem
					{
						Item = spell.Key,
						Count = spell.Value
					});
					cellId++;
				}
			}
			return armyReserve;
		}
		/// <summary>
		/// Maps [0, max] onto itself on a curve: value 0 gives 0 and value max gives max. With bs
		/// 0.5, max 10 and value 5: 0.5^0.5 is about 0.7071, minus 0.5 is 0.2071, divided by 0.5 is
		/// 0.4142, and times 10 gives about 4.14.
		/// </summary>
		public static float Transform(float value, float bs, float max)
		{
			float ratio = value / max;
			return (float)((System.Math.Pow(bs, 1.0 - (double)ratio) - (double)bs) / (1.0 - (double)bs)) * max;
		}
		/// <summary>
		/// Counts only non-premium unlocked units and compares their current battle experience with
		/// their level-1 experience. Each point of relative gain adds five to the multiplier:
		/// current 120 against base 100 gives (1.2-1)*5+1 = 2.0.
		/// </summary>
		public static decimal ComputeExpMultiplier(PrivateProfile privateProfile)
		{
			int currentExp = 0;
			int maxExp = 0;
			int baseExp = 0;
			foreach (KeyValuePair<string, PrivateProfile.UnitUpgrade> availableUnitsUpgrade in privateProfile.GetAvailableUnitsUpgrades())
			{
				if (!Balance.Balance.ShopBalance.IsPremiumUnit(availableUnitsUpgrade.Value.UnitBalanceData.Type))
				{
					currentExp += availableUnitsUpgrade.Value.UnitBalanceData.BattleExp;
					baseExp += Balance.Balance.UnitsBalance.GetData(availableUnitsUpgrade.Value.UnitBalanceData.Type, 1).BattleExp;
					maxExp += Balance.Balance.UnitsBalance.GetMaxLevel(availableUnitsUpgrade.Value.UnitBalanceData.Type).BattleExp;
				}
			}
			return ((decimal)currentExp / (decimal)baseExp - 1.0m) * 5.0m + 1.0m;
		}
		/// <summary>
		/// Sums BattleExp times count over occupied cells and truncates the result to int. 3 units
		/// worth 10 and 2 worth 25 give 80. Any occupied cell must hold a Unit, or the cast throws.
		/// </summary>
		public static int ComputeExp(ArmyContainerBase armyContainer)
		{
			decimal exp = default(decimal);
			for (int i = 0; i < armyContainer.CellsCount; i++)
			{
				BuildQueueElem cellData = armyContainer.GetCellData(i);
				if (cellData.Count != 0)
				{
					Unit unit = (Unit)cellData.Item;
					exp += (decimal)(unit.BalanceData.BattleExp * cellData.Count);
				}
			}
			return (int)exp;
		}
		/// <summary>
		/// Clears cells whose unit type equals the peasant name from balance.
		/// </summary>
		public static void ClearPeasants(ArmySquad army)
		{
			for (int i = 0; i < army.CellsCount; i++)
			{
				BuildQueueElem cellData = army.GetCellData(i);
				Unit unit = cellData.Item as Unit;
				if (!(unit == null) && unit.BalanceData.Type == Balance.Balance.UnitsBalance.PeasantName)
				{
					army.SetCellData(i, default(BuildQueueElem));
				}
			}
		}
		/// <summary>
		/// Returns the first empty cell in the run's shuffled order that passes the filter, or null
		/// if none does. The order is shuffled once per generation, so repeated calls favour the
		/// same cells.
		/// </summary>
		private static ArmySlotsBalance.Data GetRandomCell(ArmyParams armyParams, Func<ArmySlotsBalance.Data, bool> filter)
		{
			foreach (ArmySlotsBalance.Data shuffledCell in armyParams.ShuffledCells)
			{
				if (armyParams.Squad.GetCellData(shuffledCell.Id).Count == 0 && filter(shuffledCell))
				{
					return shuffledCell;
				}
			}
			return null;
		}
		/// <summary>
		/// Draws uniformly among the pool entries that pass the filter, or returns null when none
		/// pass.
		/// </summary>
		private static UnitBalanceData GetRandomUnit(ArmyParams armyParams, Func<UnitBalanceData, bool> filter)
		{
			List<UnitBalanceData> candidates = armyParams.Units.Where(filter).ToList();
			if (candidates.Count == 0)
			{
				return null;
			}
			return candidates[MathLib.Random.Global.Next(candidates.Count)];
		}
		/// <summary>
		/// A null cell or an empty cell counts as no match, so neighbour positions that the layout
		/// lookup yields null for need no separate check.
		/// </summary>
		private static bool CheckUnit(ArmyParams armyParams, ArmySlotsBalance.Data cell, Func<UnitBalanceData, bool> filter)
		{
			if (cell == null)
			{
				return false;
			}
			BuildQueueElem cellData = armyParams.Squad.GetCellData(cell.Id);
			if (cellData.Count == 0)
			{
				return false;
			}
			if (filter(((Unit)cellData.Item).BalanceData))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Tests the four orthogonal neighbours and stops at the first match.
		/// </summary>
		private static bool CheckNearUnit(ArmyParams armyParams, ArmySlotsBalance.Data cell, Func<UnitBalanceData, bool> filter)
		{
			if (cell == null)
			{
				return false;
			}
			if (CheckUnit(armyParams, Balance.Balance.ArmySlotsBalance.GetData(cell.Pos + new Vector2di(-1, 0)), filter))
			{
				return true;
			}
			if (CheckUnit(armyParams, Balance.Balance.ArmySlotsBalance.GetData(cell.Pos + new Vector2di(1, 0)), filter))
			{
				return true;
			}
			if (CheckUnit(armyParams, Balance.Balance.ArmySlotsBalance.GetData(cell.Pos + new Vector2di(0, 1)), filter))
			{
				return true;
			}
			if (CheckUnit(armyParams, Balance.Balance.ArmySlotsBalance.GetData(cell.Pos + new Vector2di(0, -1)), filter))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// The setter places one unit only when both slot and unit are non-null and the cell is
		/// empty, and it records each slot it filled. If the whole squad then fails validation,
		/// only those recorded cells are cleared. The result is false when validation fails or
		/// nothing was placed, so a template that found no unit or cell fails and TemplateList
		/// moves on.
		/// </summary>
		public static bool TrySetToArmy(ArmyParams armyParams, Action<Action<ArmySlotsBalance.Data, UnitBalanceData>> setup)
		{
			List<ArmySlotsBalance.Data> backup = new List<ArmySlotsBalance.Data>();
			setup(delegate(ArmySlotsBalance.Data slot, UnitBalanceData unit)
			{
				if (slot != null && unit != null && armyParams.Squad.GetCellData(slot.Id).Count <= 0)
				{
					backup.Add(slot);
					armyParams.Squad.SetCellData(slot.Id, new BuildQueueElem
					{
						Item = new Unit(unit),
						Count = 1
					});
				}
			});
			if (!IsArmyValid(armyParams.Army, armyParams.Squad))
			{
				foreach (ArmySlotsBalance.Data slot in backup)
				{
					armyParams.Squad.SetCellData(slot.Id, default(BuildQueueElem));
				}
				return false;
			}
			if (backup.Count == 0)
			{
				return false;
			}
			GetArmySize(armyParams.Squad);
			armyParams.Army.GetArmyCapacity();
			return true;
		}
		/// <summary>
		/// Clears the army's own container first, so ValidateArmy compares against size 0 and its
		/// size check reduces to new size over capacity. The pool holds the upgraded data of
		/// unlocked units, peasants excluded. Each round places at most one unit.
		/// </summary>
		public static ArmySquad generateArmy(PrivateProfile profile, IArmy army)
		{
			for (int i = 0; i < army.GetArmyContainer().CellsCount; i++)
			{
				army.GetArmyContainer().SetCellData(i, default(BuildQueueElem));
			}
			Dictionary<string, PrivateProfile.UnitUpgrade> availableUnitsUpgrades = profile.GetAvailableUnitsUpgrades();
			ArmySquad armySquad = new ArmySquad();
			List<ArmySlotsBalance.Data> shuffledCells = new List<ArmySlotsBalance.Data>(Balance.Balance.ArmySlotsBalance.Cells);
			ExtensionMethods.Shuffle(shuffledCells);
			ArmyParams armyParams = new ArmyParams
			{
				Army = army,
				Squad = armySquad,
				Units = availableUnitsUpgrades.Where((KeyValuePair<string, PrivateProfile.UnitUpgrade> x) => x.Value.Unlocked && x.Key != Balance.Balance.UnitsBalance.PeasantName).Select((KeyValuePair<string, PrivateProfile.UnitUpgrade> x) => x.Value.UnitBalanceData).ToList(),
				ShuffledCells = shuffledCells
			};
			TemplateList templateList = new TemplateList();
			// A "swordsman" entry must exist or the indexer throws. Filters use Hp above this
			// threshold, so a unit needs at least the swordsman's Hp: with swordsman Hp 100 the
			// threshold is 99 and Hp 100 passes.
			int strongUnitHp = availableUnitsUpgrades["swordsman"].UnitBalanceData.Hp - 1;
			// Weights total 386, so this ranged non-healer in a cell with Y equal 2 is tried first
			// about 100 times in 386.
			templateList.AddTemplate(100, new Template(delegate
			{
				UnitBalanceData unit = GetRandomUnit(armyParams, (UnitBalanceData u) => u.UnitType == UnitType.Unit && u.AttackType == AttackType.Ranged && u.Type != "healer");
				ArmySlotsBalance.Data cell = GetRandomCell(armyParams, (ArmySlotsBalance.Data c) => c.Y == 2);
				return TrySetToArmy(armyParams, delegate(Action<ArmySlotsBalance.Data, UnitBalanceData> setter)
				{
					setter(cell, unit);
				});
			}));
			// The most likely pick is a sturdy melee unit or a dragon in a small cell on row y 1
			// whose neighbour at y plus 1 already holds any unit.
			templateList.AddTemplate(200, new Template(delegate
			{
				UnitBalanceData unit = GetRandomUnit(armyParams, (UnitBalanceData u) => u.UnitType == UnitType.Unit && u.Hp > strongUnitHp && (u.AttackType == AttackType.Melee || u.Type == "dragon"));
				ArmySlotsBalance.Data cell = GetRandomCell(armyParams, delegate(ArmySlotsBalance.Data c)
				{
					if (c != null && c.Type == ArmySlotType.Small && c.Pos.y == 1 && CheckUnit(armyParams, Balance.Balance.ArmySlotsBalance.GetData(c.Pos + new Vector2di(0, 1)), (UnitBalanceData nearUnit) => true))
					{
						return true;
					}
					return false;
				});
				return TrySetToArmy(armyParams, delegate(Action<ArmySlotsBalance.Data, UnitBalanceData> setter)
				{
					setter(cell, unit);
				});
			}));
			// A sturdy melee or dragon-style splash unit without a damage-absorb aura, in any
			// small cell.
			templateList.AddTemplate(50, new Template(delegate
			{
				UnitBalanceData unit = GetRandomUnit(armyParams, (UnitBalanceData u) => u.UnitType == UnitType.Unit && u.Hp > strongUnitHp && u.DamageAbsorberAuraPercent == 0m && (u.AttackType == AttackType.Melee || u.SplashDamageType == SplashDamageType.DragonStyle));
				ArmySlotsBalance.Data cell = GetRandomCell(armyParams, (ArmySlotsBalance.Data c) => c.Type == ArmySlotType.Small);
				return TrySetToArmy(armyParams, delegate(Action<ArmySlotsBalance.Data, UnitBalanceData> setter)
				{
					setter(cell, unit);
				});
			}));
			// auraSize adds up the sizes of aura units already placed. A new aura unit needs
			// capacity of at least twice its size and a squad of at least four times auraSize: the
			// first one passes at 0, and after one of size 2 the squad must reach 8. Its cell must
			// be small and next to a unit with Hp over 100.
			templateList.AddTemplate(20, new Template(delegate
			{
				int auraSize = 0;
				for (int j = 0; j < armyParams.Squad.CellsCount; j++)
				{
					Unit squadUnit = (Unit)armyParams.Squad.GetCellData(j).Item;
					if (squadUnit != null && squadUnit.BalanceData.DamageAbsorberAuraPercent > 0m)
					{
						auraSize += squadUnit.BalanceData.Size;
					}
				}
				UnitBalanceData unit = GetRandomUnit(armyParams, (UnitBalanceData u) => u.DamageAbsorberAuraPercent > 0m);
				ArmySlotsBalance.Data cell = GetRandomCell(armyParams, delegate(ArmySlotsBalance.Data c)
				{
					if (c != null && c.Type == ArmySlotType.Small && CheckNearUnit(armyParams, c, (UnitBalanceData nearUnit) => nearUnit.UnitType == UnitType.Unit && nearUnit.Hp > 100))
					{
						return true;
					}
					return false;
				});
				int armySize = GetArmySize(armyParams.Squad);
				int armyCapacity = armyParams.Army.GetArmyCapacity();
				if (unit == null || armyCapacity < unit.Size * 2 || armySize < auraSize * 4)
				{
					return false;
				}
				return TrySetToArmy(armyParams, delegate(Action<ArmySlotsBalance.Data, UnitBalanceData> setter)
				{
					setter(cell, unit);
				});
			}));
			// A healer goes only into a small cell on row y 1 next to a unit with more than twice
			// the sturdy threshold.
			templateList.AddTemplate(5, new Template(delegate
			{
				UnitBalanceData unit = GetRandomUnit(armyParams, (UnitBalanceData u) => u.Type == "healer");
				ArmySlotsBalance.Data cell = GetRandomCell(armyParams, delegate(ArmySlotsBalance.Data c)
				{
					if (c != null && c.Type == ArmySlotType.Small && c.Pos.y == 1 && CheckNearUnit(armyParams, c, (UnitBalanceData nearUnit) => nearUnit.UnitType == UnitType.Unit && nearUnit.Hp > strongUnitHp * 2))
					{
						return true;
					}
					return false;
				});
				return TrySetToArmy(armyParams, delegate(Action<ArmySlotsBalance.Data, UnitBalanceData> setter)
				{
					setter(cell, unit);
				});
			}));
			// Once any weapon is placed, another is allowed only if the squad size is at least
			// twice the total weapon size. The weapon must not be a ram, must fit twice into
			// capacity and goes into a big cell.
			templateList.AddTemplate(10, new Template(delegate
			{
				int weaponSize = 0;
				for (int j = 0; j < armyParams.Squad.CellsCount; j++)
				{
					Unit squadUnit = (Unit)armyParams.Squad.GetCellData(j).Item;
					if (squadUnit != null && squadUnit.BalanceData.UnitType == UnitType.Weapon)
					{
						weaponSize += squadUnit.BalanceData.Size;
					}
				}
				int armySize = GetArmySize(armyParams.Squad);
				if (weaponSize > 0 && armySize < weaponSize * 2)
				{
					return false;
				}
				int armyCapacity = armyParams.Army.GetArmyCapacity();
				UnitBalanceData unit = GetRandomUnit(armyParams, (UnitBalanceData u) => u.UnitType == UnitType.Weapon && u.Type != "ram" && armyCapacity >= u.Size * 2);
				ArmySlotsBalance.Data cell = GetRandomCell(armyParams, (ArmySlotsBalance.Data c) => c.Type == ArmySlotType.Big);
				if (unit == null)
				{
					return false;
				}
				return TrySetToArmy(armyParams, delegate(Action<ArmySlotsBalance.Data, UnitBalanceData> setter)
				{
					setter(cell, unit);
				});
			}));
			// Low-weight fallback: any battle unit except healer, spy and sentinel in a small
			// cell.
			templateList.AddTemplate(1, new Template(delegate
			{
				UnitBalanceData unit = GetRandomUnit(armyParams, (UnitBalanceData u) => u.UnitType == UnitType.Unit && u.Type != "healer" && u.Type != "spy" && u.Type != "sentinel");
				ArmySlotsBalance.Data cell = GetRandomCell(armyParams, (ArmySlotsBalance.Data c) => c.Type == ArmySlotType.Small);
				return TrySetToArmy(armyParams, delegate(Action<ArmySlotsBalance.Data, UnitBalanceData> setter)
				{
					setter(cell, unit);
				});
			}));
			// The loop stops after 100 rounds, when the size hits capacity exactly, or when no
			// template can place anything.
			for (int i = 0; i < 100; i++)
			{
				if (GetArmySize(armySquad) == army.GetArmyCapacity() || !templateList.Apply(armyParams))
				{
					break;
				}
			}
			GetArmySize(armySquad);
			army.GetArmyCapacity();
			return armySquad;
		}
		/// <summary>
		/// Runs 10 passes over shuffled small empty cells. Each cell gets the first remaining unit,
		/// in priority order, that keeps the squad valid. A used unit leaves the list, so later
		/// cells prefer the others. The list refills when it runs out and again after each pass.
		/// The army's container is not cleared, so validation compares against its current
		/// contents.
		/// </summary>
		public static ArmySquad generateArmyForAnalyzer(IArmy army, List<Unit> unitsByPriority)
		{
			ArmySquad armySquad = new ArmySquad();
			List<ArmySlotsBalance.Data> cells = new List<ArmySlotsBalance.Data>(Balance.Balance.ArmySlotsBalance.Cells);
			ExtensionMethods.Shuffle(cells);
			List<Unit> remainingUnits = new List<Unit>(unitsByPriority);
			for (int i = 0; i < 10; i++)
			{
				foreach (ArmySlotsBalance.Data cell in cells)
				{
					if (armySquad.GetCellData(cell.Id).Count != 0 || cell.Type != ArmySlotType.Small)
					{
						continue;
					}
					foreach (Unit unit in remainingUnits)
					{
						armySquad.SetCellData(cell.Id, new BuildQueueElem
						{
							Item = unit,
							Count = 1
						});
						if (IsArmyValid(army, armySquad))
						{
							remainingUnits.Remove(unit);
							break;
						}
						armySquad.SetCellData(cell.Id, default(BuildQueueElem));
					}
					if (remainingUnits.Count == 0)
					{
						remainingUnits = new List<Unit>(unitsByPriority);
					}
				}
				remainingUnits = new List<Unit>(unitsByPriority);
			}
			return armySquad;
		}
		/// <summary>
		/// Compared with an empty squad, every positive count counts as lost, so the result is the
		/// per-item total of the squad.
		/// </summary>
		public static ArmyReserve GetArmyTotals(ArmySquad squad)
		{
			return ComputeLosts(squad, new ArmySquad(), new List<KeyValuePair<Unit, int>>());
		}
		/// <summary>
		/// Totals each non-spell item and buckets the total: up to 2 gives 1, 3 to 4 gives 2, and 5
		/// or more gives 3. For example, 5 archers show as 3.
		/// </summary>
		public static ArmyReserve GetArmyOverview(ArmySquad squad)
		{
			Dictionary<Item, int> counts = new Dictionary<Item, int>();
			for (int i = 0; i < squad.CellsCount; i++)
			{
				BuildQueueElem cellData = squad.GetCellData(i);
				if (!(cellData.Item == null) && (cellData.Item as Unit).BalanceData.UnitType != UnitType.Spell)
				{
					if (!counts.ContainsKey(cellData.Item))
					{
						counts.Add(cellData.Item, 0);
					}
					counts[cellData.Item] += cellData.Count;
				}
			}
			int cellId = 0;
			ArmyReserve armyReserve = new ArmyReserve();
			foreach (KeyValuePair<Item, int> entry in counts)
			{
				int count = (entry.Value <= 2) ? 1 : ((entry.Value <= 4) ? 2 : 3);
				armyReserve.SetCellData(cellId++, new BuildQueueElem
				{
					Item = entry.Key,
					Count = count
				});
			}
			return armyReserve;
		}
		/// <summary>
		/// Buckets spell counts: up to 4 gives 1, 5 to 8 gives 2, 9 to 14 gives 3, and above 14
		/// gives 4. For example, 10 gives 3.
		/// </summary>
		public static int GetSpellOverview(int spell)
		{
			return (spell > 4) ? ((spell <= 8) ? 2 : ((spell <= 14) ? 3 : 4)) : 1;
		}
		/// <summary>
		/// Swaps in a new Unit when the profile's upgrade data is a different object from the
		/// unit's own data, compared by reference, and keeps the cell count. Units with no upgrade
		/// entry stay as they are.
		/// </summary>
		public static void FixArmyUpgrades(Dictionary<string, PrivateProfile.UnitUpgrade> upgrades, ArmyContainerBase army)
		{
			for (int i = 0; i < army.CellsCount; i++)
			{
				BuildQueueElem cellData = army.GetCellData(i);
				Unit unit = cellData.Item as Unit;
				if (!(unit == null) && upgrades.TryGetValue(unit.BalanceData.Type, out PrivateProfile.UnitUpgrade upgrade) && (object)upgrade.UnitBalanceData != (object)unit.BalanceData)
				{
					army.SetCellData(i, new BuildQueueElem
					{
						Item = new Unit(upgrade.UnitBalanceData),
						Count = cellData.Count
					});
				}
			}
		}
		/// <summary>
		/// Upgrades are applied to the clone, not to armyAfter itself, before the army takes the
		/// result.
		/// </summary>
		public static void ApplyLosses(PrivateProfile privateProfile, IArmy army, ArmySquad armyAfter)
		{
			ArmySquad newArmy = armyAfter.Clone();
			FixArmyUpgrades(privateProfile.GetAvailableUnitsUpgrades(), newArmy);
			army.UpdateArmy(newArmy);
		}
	}
}

/*
 * Picks a battle move for the active player by running a depth-limited minimax search with
 * alpha-beta cutoffs over simulated copies of the battle. The public Solve records who maximizes,
 * installs both strategies and captures each army's starting description as the baseline. It then
 * calls the recursive Solve, which takes candidate moves from GetMoves, plays each one on a pooled
 * controller, and either recurses or scores the position with EstimateRank. The score compares how
 * each army's current description has changed from its baseline, weighted by a Strategy whose
 * random decay degrees shrink most terms as the battle progresses. The chosen root move lives in
 * shared instance fields that each public Solve call resets, and weapon-control flags are restored
 * before it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathLib;
using Heroes.Common.Operations;
using Heroes.Common.Balance;

namespace Heroes.Common.Game.Battle
{
	/// <summary>
	/// Стратегия решения. Через веса определяеется, по какому из критериев следует принимать решение.
	/// </summary>
	public class Strategy
	{
		#region проперти
		
		/// <summary>
		/// Соответствие ячейкам юнитов приоритета ее уничтожения. Чем выше значение, тем выше приоритет
		/// </summary>
		public Dictionary<int, double> PriorityTargetCell { get; set; }

		/// <summary>
		/// Юниты (слоты), с которых должно начинаться исследование вариантов
		/// </summary>
		public List<int> RootCells { get; set; }

		/// <summary>
		/// Юниты (слоты), с которых желательно начинать исследование вариантов
		/// </summary>
		public List<int> PreferredRootCells { get; set; }

		/// <summary>
		/// Юниты (не), которые не требуется уничтожать при учете веса уничтожения ячейки
		/// </summary>
		public List<int> IgnoreDestCells { get; set; }

		/// <summary>
		/// Не учитывать последние поврежденные ячейки при оценке
		/// </summary>
		public bool IgnoreLastDamagedCells { get; set; }

		/// <summary>
		/// Степень уменьшения вариаций продвижения в сторону победтельного результата
		/// </summary>
		public float PlayFurtherWeightDecreaseDegree { get; set; }

		/// <summary>
		/// Степень уменьшения вариаций от HP
		/// </summary>
		public float HpFinishOffDegree { get; set; }

		/// <summary>
		/// Степень уменьшения вариаций от Энергии
		/// </summary>
		public float EnergyFinishOffDegree { get; set; }

		/// <summary>
		/// Степень уменьшения вариаций энергетического перевеса по мере продвижения боя
		/// </summary>
		public float EnergyAdvantageWeightDecreaseDegree { get; set; }

		/// <summary>
		/// Степень уменьшения вариаций влияния количества орудий по мере увеличения силы Атакующего
		/// </summary>
		public float WeaponsWeightDecreaseDegree { get; set; }

		/// <summary>
		/// Степень уменьшения вариаций влияния энергии заклинаний
		/// </summary>
		public float SpellPointsWeightDecreaseDegree { get; set; }

		/// <summary>
		/// Степень уменьшения вариаций влияния суммы перезарядок юнитов
		/// </summary>
		public float CooldownSumWeightDecreaseDegree { get; set; }

		/// <summary>
		/// Степень уменьшения вариаций влияния продолжительности баффов юнитов
		/// </summary>
		public float BuffsSumWeightDecreaseDegree { get; set; }

		/// <summary>
		/// Степень уменьшения вариаций влияния выполнения стратегии
		/// </summary>
		public float StrategyWeightDecreaseDegree { get; set; }

		#endregion

		#region инициализация
		
		/// <summary>
		/// Draws every decay degree and base weight with the bounds passed to rnd.Next, so two
		/// instances score the same position differently. isMaximizing only changes the finish-off
		/// degrees: the maximizer gets HpFinishOffDegree 1 and leaves EnergyFinishOffDegree at 0,
		/// while the other side gets both drawn with the bounds 0.5 and 0.9. BaseUnitsHpWeight is
		/// fixed at 1 and is the scale the other base weights are set against.
		/// </summary>
		public Strategy(bool isMaximizing)
		{
			// Uses the shared MathLib.Random.Global instance rather than the solver's own _rnd.
			var rnd = MathLib.Random.Global;

			if (isMaximizing)
			{
				HpFinishOffDegree = 1f;
			}
			else
			{
				HpFinishOffDegree = rnd.Next(0.5f, 0.9f);
				EnergyFinishOffDegree = rnd.Next(0.5f, 0.9f);
			}

			// Degrees drawn between 2 and 6 feed 1 - progress^degree in GetPowerChangeFor, and a
			// higher degree keeps the weight near 1 for longer. For example, at progress 0.5 a
			// degree of 2 gives 0.75 and a degree of 6 gives about 0.984.
			EnergyAdvantageWeightDecreaseDegree = rnd.Next(2f, 6f);
			BaseUnitsHpWeight = 1f;
			WeaponsWeightDecreaseDegree = rnd.Next(2f, 6f);
			SpellPointsWeightDecreaseDegree = rnd.Next(2f, 6f);
			CooldownSumWeightDecreaseDegree = rnd.Next(2f, 6f);
			BuffsSumWeightDecreaseDegree = rnd.Next(2f, 6f);
			StrategyWeightDecreaseDegree = rnd.Next(2f, 6f);
			PlayFurtherWeightDecreaseDegree = rnd.Next(2f, 6f);
			BaseUnitsCountWeight = rnd.Next(0.3f, 0.7f);
			BaseEnergyAdvantageWeight = rnd.Next(0.01f, 0.05f);
			// Dividing by 10 puts the spell points and cooldown weights between 0.001 and 0.005,
			// and the buff rounds weight below divides by 20 to get 0.0005 to 0.0025. This keeps
			// these terms small next to the HP weight of 1.
			BaseSpellPointsWeight = rnd.Next(0.01f, 0.05f) / 10f;
			BaseCooldownSumWeight = rnd.Next(0.01f, 0.05f) / 10f;
			BaseBuffRoundsSumWeight = rnd.Next(0.01f, 0.05f) / 20f;
			BaseStrategyWeight = rnd.Next(0.3f, 0.7f);
		}
		
		#endregion

		/// <summary>
		/// Spreads baseWeight by deltaPercent on either side before drawing from it. For example,
		/// base 1 with delta 0.2 gives the bounds 0.8 and 1.2.
		/// </summary>
		private double ComputeRandomWeight(MathLib.Random rnd, double baseWeight, double deltaPercent)
		{
			return rnd.Next(baseWeight - baseWeight*deltaPercent, baseWeight + baseWeight*deltaPercent);
		}

		/// <summary>
		/// Множитель для энергетического перевеса
		/// </summary>
		public double BaseEnergyAdvantageWeight { get; set; }

		/// <summary>
		/// Множитель для HP юнитов
		/// </summary>
		public double BaseUnitsHpWeight { get; set; }

		/// <summary>
		/// Множитель для количества юнитов
		/// </summary>
		public double BaseUnitsCountWeight { get; set; }

		/// <summary>
		/// Множитель для энергии заклинаний
		/// </summary>
		public double BaseSpellPointsWeight { get; set; }

		/// <summary>
		/// Множитель для суммы перезарядок
		/// </summary>
		public double BaseCooldownSumWeight { get; set; }

		/// <summary>
		/// Множитель для суммы раундов для баффов
		/// </summary>
		public double BaseBuffRoundsSumWeight { get; set; }

		/// <summary>
		/// Множитель для стратегии
		/// </summary>
		public double BaseStrategyWeight { get; set; }

		/// <summary>
		/// Множитель для юнитов, наносящих урон
		/// </summary>
		public double BaseDamageDealerWeight { get; set; }
		
		/// <summary>
		/// Prints one line per value, each indented by two spaces, with no newline after the last
		/// one. The first line is labelled FinishOffDegree but holds HpFinishOffDegree.
		/// </summary>
		public override string ToString()
		{
			var str = "";
			str += string.Format("  FinishOffDegree {0}\n", HpFinishOffDegree);
			str += string.Format("  EnergyFinishOffDegree {0}\n", EnergyFinishOffDegree);
			str += string.Format("  EnergyAdvantageWeightDecreaseDegree {0}\n", EnergyAdvantageWeightDecreaseDegree);
			str += string.Format("  WeaponsWeightDecreaseDegree {0}\n", WeaponsWeightDecreaseDegree);
			str += string.Format("  SpellPointsWeightDecreaseDegree {0}\n", SpellPointsWeightDecreaseDegree);
			str += string.Format("  CooldownSumWeightDecreaseDegree {0}\n", CooldownSumWeightDecreaseDegree);
			str += string.Format("  BuffsSumWeightDecreaseDegree {0}\n", BuffsSumWeightDecreaseDegree);
			str += string.Format("  StrategyWeightDecreaseDegree {0}\n", StrategyWeightDecreaseDegree);

			str += string.Format("  BaseEnergyAdvantageWeight {0}\n", BaseEnergyAdvantageWeight);
			str += string.Format("  BaseUnitsHpWeight {0}\n", BaseUnitsHpWeight);
			str += string.Format("  BaseUnitsCountWeight {0}\n", BaseUnitsCountWeight);
			str += string.Format("  BaseSpellPointsWeight {0}\n", BaseSpellPointsWeight);
			str += string.Format("  BaseCooldownSumWeight {0}\n", BaseCooldownSumWeight);
			str += string.Format("  BaseBuffRoundsSumWeight {0}\n", BaseBuffRoundsSumWeight);
			str += string.Format("  BaseStrategyWeight {0}", BaseStrategyWeight);
			return str;
		}
	}

	
	/// <summary>
	/// Keeps the search state in instance fields (_maximizePlayerId, the depth limits, _bestMove
	/// and the controller pool), and the public Solve overwrites that state on each call.
	/// </summary>
	public class MinimaxSolver
	{
		public static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MinimaxSolver));

		public ArmyDesc MyInitialArmyDesc { get; private set; }
		public ArmyDesc EnemyInitialArmyDesc { get; private set; }

		public Strategy MyStrategy { get; private set; }
		public Strategy EnemyStrategy { get; private set; }

		public Strategy MyStrategyFurther { get; private set; }
		public Strategy EnemyStrategyFurther{ get; private set; }

		/// <summary>
		/// Set only at recursion depth zero, together with _bestMove, and the public Solve does not
		/// clear it.
		/// </summary>
		public Rank BestMoveRank { get; private set; }

		/// <summary>
		/// Ранг - полноценная поддержка Predicted
		/// </summary>
		public class Rank
		{
			/// <summary>
			/// Value = EstimatedValue + Predicted.EstimatedValue
			/// </summary>
			public double Value
			{
				// The minimax comparison uses Value rather than EstimatedValue. For example, an
				// estimate of 2.5 with a predicted estimate of 0.4 gives 2.9.
				get
				{
					return EstimatedValue + (Predicted != null ? Predicted.EstimatedValue : 0d);
				}
			}

			/// <summary>
			/// Holds the score of the position reached by the searched moves. The placeholder rank
			/// in Solve starts it at int.MinValue or int.MaxValue.
			/// </summary>
			public double EstimatedValue { get; set; }

			public ArmyDesc MyArmyDesc { get; set; }
			public ArmyDesc EnemyArmyDesc { get; set; }

			public Strategy MyStrategy { get; set; }
			public Strategy EnemyStrategy { get; set; }

			/// <summary>
			/// Filled only when DeepEstimationEnabled is set, and its estimate is already scaled by
			/// the progress weight.
			/// </summary>
			public Rank Predicted { get; set; }
		}

		private Strategy GetStrategy(long playerId)
		{
			// Any player id other than the maximizer's maps to EnemyStrategy.
			return (playerId == _maximizePlayerId) ? MyStrategy : EnemyStrategy;
		}
		
		/// <summary>
		/// Each level of the recursive Solve takes one controller from this pool and returns it on
		/// exit. The number of controllers ever created is therefore RegisteredMaxRecursionDepth
		/// plus one.
		/// </summary>
		private BattleController CreateCtrl()
		{
			if (_ctrlCache.Count > 0) return _ctrlCache.Dequeue();
			return new BattleController(true);
		}
		
		private void DeleteCtrl(BattleController ctrl)
		{
			// A returned controller keeps its old state; reuse depends on LoadFrom overwriting it
			// before each variant is played.
			_ctrlCache.Enqueue(ctrl);
		}

		/// <summary>
		/// Counts every simulated move, and nothing here resets it between Solve calls.
		/// </summary>
		public int RegisteredIterations { get; private set; }
		public int RegisteredMaxRecursionDepth { get; private set; }

		/// <summary>
		/// When set, every player may control weapons during the search. When clear, GetMoves
		/// switches weapon control off for all players below the root.
		/// </summary>
		public bool WeaponsSolvingEnabled { get; set; }
		/// <summary>
		/// When set, each leaf estimate also plays up to 10 more full turns and adds a scaled
		/// second estimate.
		/// </summary>
		public bool DeepEstimationEnabled { get; set; }

		/// <summary>
		/// Returns the root variant with the highest Value, or null when there are no variants.
		/// targetTurnDepth limits game turns, maxRecursionDepth limits single moves, and
		/// maxSpellsTurnDepth limits the game turns in which spells are offered.
		/// </summary>
		public AiMoveVariant Solve(BattleController ctrl, Strategy strategy, Strategy enemyStrategy, int targetTurnDepth, int maxRecursionDepth, int maxSpellsTurnDepth)
		{
			_maximizePlayerId = ctrl.ActivePlayer.Player.PlayerId;
			_bestMove = null;
			
			// Weapon-control flags are captured here because the block below may change them on
			// the real controller; they are restored after the search.
			bool[] initialWeaponsControl = new bool[ctrl.Players.Count];
			for (int n = 0; n < ctrl.Players.Count; n++)
				initialWeaponsControl[n] = ctrl.Players[n].CanControlWeapons;

			var enemy = FindEnemy(ctrl.ActivePlayer);

			MyStrategy = strategy;
			EnemyStrategy = enemyStrategy;
			if (null == EnemyStrategy)
			{
				EnemyStrategy = new Strategy(false);
			}

			MyStrategyFurther = new Strategy(true);
			MyStrategyFurther.IgnoreLastDamagedCells = true;

			EnemyStrategyFurther = new Strategy(false);
			EnemyStrategyFurther.IgnoreLastDamagedCells = true;
			

			// These baselines serve every later EstimateRank call, so they must come from the real
			// controller before any move is simulated. Each side is described with its own
			// strategy against its opponent.
			MyInitialArmyDesc = ArmyDesc.DescribeArmy(ctrl.ActivePlayer, MyStrategy, enemy);
			EnemyInitialArmyDesc = ArmyDesc.DescribeArmy(enemy, EnemyStrategy, ctrl.ActivePlayer);
			_targetTurnDepth = targetTurnDepth;
			_maxRecursionDepth = maxRecursionDepth;
			_maxSpellsTurnsDepth = maxSpellsTurnDepth;

			if (WeaponsSolvingEnabled)
			{
				foreach (var p in ctrl.Players)
					p.CanControlWeapons = true;
			}
			// The alpha-beta window starts at the full int range. The move path list is sized for
			// two moves per game turn.
			Solve(0, 0, int.MinValue, int.MaxValue, ctrl, new List<AiMoveVariant>(_targetTurnDepth * 2));


			for (int n = 0; n < ctrl.Players.Count; n++)
				ctrl.Players[n].CanControlWeapons = initialWeaponsControl[n];

			return _bestMove;
		}
		
		#region вспомогательные функции/свойства

		private long _maximizePlayerId;

		private AiMoveVariant _bestMove;
		private int _targetTurnDepth;
		private int _maxRecursionDepth;
		private int _maxSpellsTurnsDepth;
		private MathLib.Random _rnd = new MathLib.Random();
		private Queue<BattleController> _ctrlCache = new Queue<BattleController>();

		/// <summary>
		/// Builds candidates in a fixed priority order. At the root, strategy RootCells restrict
		/// the choice. After an own bless, sight or rage cast on an own cell, only that cell's
		/// moves follow. Otherwise spells come first (within the spell turn depth), then weapons
		/// not yet used this turn, then all unit moves plus a hold-turn option.
		/// </summary>
		private List<AiMoveVariant> GetMoves(PlayerLogic playerLogic, int recursionDepth, int gameTurnDepth, List<AiMoveVariant> madeMoves)
		{
			// Non-spell cells always pass. Obstacle, magic shield and antimagic spells never pass,
			// and bless passes only in the first game turn (gameTurnDepth 0).
			Func<IBattleCell, bool> globalSpellFilter =
				delegate(IBattleCell srcCell)
				{
					if (srcCell.Unit.BalanceData.UnitType == UnitType.Spell
						)
					{
						var b = Balance.Balance.UnitsBalance;

						if (b.IsUnitOfType(srcCell.Unit.BalanceData, AiKnownUnitTypes.obstacle)
							|| b.IsUnitOfType(srcCell.Unit.BalanceData, AiKnownUnitTypes.magicshield)
							|| b.IsUnitOfType(srcCell.Unit.BalanceData, AiKnownUnitTypes.antimagic)
							) return false;
						if (gameTurnDepth > 0 && b.IsUnitOfType(srcCell.Unit.BalanceData, AiKnownUnitTypes.bless))
							return false;
					}
					return true;
				}
			;

			// Below the root, weapon control is switched off on the controller being searched
			// unless weapon solving is enabled.
			if (!WeaponsSolvingEnabled && recursionDepth > 0)
			{
				for (int n = 0; n < playerLogic.BattleController.Players.Count; n++)
					playerLogic.BattleController.Players[n].CanControlWeapons = false;
			}

			var variants = new List<AiMoveVariant>();

			// Создания объекта состояния для Ai
			var aiState = AvailableMovesHelper.AiState.Create(playerLogic.BattleController, _rnd);
			// Uses the strategy of the player about to move, so both sides search with their own
			// weights.
			aiState.Strategy = GetStrategy(playerLogic.Player.PlayerId);

			// Если корневые ячейки не пустое, запрещены все другие ячейки 
			if (recursionDepth == 0 && aiState.Strategy.RootCells != null && aiState.Strategy.RootCells.Count > 0)
			{
				// With RootCells set at the root, only spells and units in those cells are
				// offered, spells still pass the global filter, and no hold-turn option is added.
				variants.AddRange(AvailableMovesHelper.GetAvailableSpellMoves(aiState, delegate(IBattleCell x) { return aiState.Strategy.RootCells.Contains(x.CellId) && globalSpellFilter(x); }));
				variants.AddRange(AvailableMovesHelper.GetAvailableUnitMoves(aiState, delegate(IBattleCell x) { return aiState.Strategy.RootCells.Contains(x.CellId); }));
				return variants;
			}


			if (madeMoves.Count > 0)
			{
				// Looks only at the last move of the current path.
				var m = madeMoves[madeMoves.Count - 1];
				if (m.SrcCell != null && m.SrcCell.PlayerLogic.Player.PlayerId == playerLogic.Player.PlayerId
					&& m.SrcCell.Unit.BalanceData.UnitType == UnitType.Spell
					)
				{
					// The target is looked up again by id because the recorded variant may refer
					// to a cell of another controller.
					var targetCell = playerLogic.GetCell(m.TargetCell.CellId);
					if (targetCell.PlayerLogic == playerLogic)
					{
						var spellBalance = m.SrcCell.Unit.BalanceData;
						if (Balance.Balance.UnitsBalance.IsUnitOfType(spellBalance, AiKnownUnitTypes.bless)
							|| Balance.Balance.UnitsBalance.IsUnitOfType(spellBalance, AiKnownUnitTypes.sight)
							|| Balance.Balance.UnitsBalance.IsUnitOfType(spellBalance, AiKnownUnitTypes.rage)
							)
						{
							variants.AddRange(AvailableMovesHelper.GetAvailableMoves(aiState, targetCell));
						}
					}
				}
			}

			if (variants.Count == 0)
			{
				// Spells are offered only while gameTurnDepth is at most _maxSpellsTurnsDepth. For
				// example, a value of 0 allows them only in the first turn.
				if (gameTurnDepth <= _maxSpellsTurnsDepth)
				{
					variants.AddRange(AvailableMovesHelper.GetAvailableSpellMoves(aiState,
						delegate(IBattleCell x)
						{
							return globalSpellFilter(x);
						}));
				}
				if (variants.Count == 0 && !aiState.BattleController.ActivePlayer.IsWeaponsUsedThisTurn && aiState.BattleController.ActivePlayer.CanControlWeapons)
				{
					variants.AddRange(AvailableMovesHelper.GetAvailableUnitMoves(aiState, delegate(IBattleCell x) { return x.Unit.BalanceData.UnitType == UnitType.Weapon; }));
					// When the root offers weapon moves, _maxRecursionDepth drops to 0, so each
					// weapon variant is scored straight away. The limit stays at 0 for the rest of
					// this search until the public Solve sets it again.
					if (variants.Count > 0 && recursionDepth == 0)
						_maxRecursionDepth = 0;
				}

				if (variants.Count == 0)
				{
					variants.AddRange(AvailableMovesHelper.GetAvailableUnitMoves(aiState, delegate(IBattleCell x) { return true; }));
					// CanHoldTurn is told whether any unit move exists. If it allows holding, a
					// variant with null cells stands for passing the turn.
					if (aiState.BattleController.Grid.CanHoldTurn(variants.Count > 0))
						variants.Add(new AiMoveVariant(null, null, null));
				}
			}

			return variants;
		}


		/// <summary>
		/// Runs a minimax step with alpha-beta pruning. A level maximizes when the active player is
		/// the maximizer, and it can repeat that side because one player may move several times in
		/// a row. It returns the best Rank found, taken from a leaf estimate.
		/// </summary>
		private Rank Solve(int recursionDepth, int gameTurnDepth, double alpha, double beta, BattleController rootCtrl, List<AiMoveVariant> madeMoves)
		{
			// Tracks the deepest level reached, which also sizes the controller pool.
			this.RegisteredMaxRecursionDepth = System.Math.Max(RegisteredMaxRecursionDepth, recursionDepth);
			// Подготовка
			for (int pn = 0; pn < rootCtrl.Players.Count; pn++)
			{
				var plogic = rootCtrl.Players[pn];
				// Validates the stats of living cells so the move generator and the estimates see
				// current values.
				for (int cn = 0; cn < plogic.Cells.Length; cn++)
				{
					// Причесывание статов перед деревом рассчетом
					if (plogic.Cells[cn].Hp > 0)
						plogic.Cells[cn].ValidateCurrentStats();
				}
			}


			var reallyAvailableVariants = GetMoves(rootCtrl.ActivePlayer, recursionDepth, gameTurnDepth, madeMoves);

			// Выбор лучшего варианта
			var bestRank = new Rank();

			bool maximize = rootCtrl.ActivePlayer.Player.PlayerId == _maximizePlayerId;

			if (maximize)
			{
				// The placeholder rank is replaced by the first variant that beats it. If there
				// are no variants, this extreme value is what gets returned.
				bestRank.EstimatedValue = int.MinValue;
			}
			else
			{
				bestRank.EstimatedValue = +int.MaxValue;
			}

			int loopIterations = 0;

			// One controller serves every variant at this level, and LoadFrom resets it from
			// rootCtrl before each one is played.
			var testCtrl = CreateCtrl();
			for (int variantIndex = 0; variantIndex < reallyAvailableVariants.Count; variantIndex++)
			{
				var variant = reallyAvailableVariants[variantIndex];

				var testController = testCtrl;
				testController.LoadFrom(rootCtrl);
				testController.EnableMaximumPerformanceForAiComputation = true;
				var affectedPlayer = testController.ActivePlayer;

				// The move runs to completion before it is added to the path, so the next GetMoves
				// call and the estimates see the settled position.
				MakeMove(affectedPlayer, variant.ToBattleCmd());
				madeMoves.Add(variant);

				RegisteredIterations++;

				Rank curRank;
				// A branch becomes a leaf when the battle ends, the game turn limit is reached or
				// the move depth limit is reached.
				if (testController.State == BattleControllerState.FINISHED || gameTurnDepth >= _targetTurnDepth || recursionDepth >= _maxRecursionDepth)
				{
					curRank = EstimateRank(testController, madeMoves);
				}
				else
				{
					// A game turn counts only when the active player changes. For example, two
					// moves in a row by one player keep gameTurnDepth the same, and the hand-off
					// adds 1.
					curRank = Solve(recursionDepth + 1, gameTurnDepth + (testController.ActivePlayer == affectedPlayer ? 0 : 1), alpha, beta, testController, madeMoves);
				}

				if (maximize)
				{
					if (curRank.Value > bestRank.Value)
					{
						bestRank = curRank;
						if (recursionDepth == 0)
						{
							_bestMove = variant;
							BestMoveRank =bestRank;
						}
					}

					// Raises the lower bound that the minimizing levels below test against.
					alpha = System.Math.Max(alpha, bestRank.Value);
				}
				else
				{
					if (curRank.Value < bestRank.Value)
					{
						bestRank = curRank;
					}
					beta = System.Math.Min(beta, bestRank.Value);
				}
				++loopIterations;

				// Pops the variant so madeMoves stays equal to the path from the root.
				if (madeMoves.Count > 0)
					madeMoves.RemoveAt(madeMoves.Count - 1);

				// Once the window closes, the remaining variants cannot change the parent's choice
				// and are skipped.
				if (beta <= alpha)
				{
					break;
				}
			}

			DeleteCtrl(testCtrl);

			return bestRank;
		}

		/// <summary>
		/// Sends the command and then calls ProcessLogic repeatedly until it returns true.
		/// </summary>
		private void MakeMove(PlayerLogic playerLogic, IOperation op)
		{
			playerLogic.BattleController.ProcessCmd(playerLogic.Player.PlayerId, op);
			do
			{
			} while (!playerLogic.BattleController.ProcessLogic());
		}

		/// <summary>
		/// Returns the first player whose id differs from the given one, or null if there is none.
		/// </summary>
		private PlayerLogic FindEnemy(PlayerLogic playerLogic)
		{
			for (int k = 0; k < playerLogic.BattleController.Players.Count; k++)
			{
				var currentPlayerLogic = playerLogic.BattleController.Players[k];
				if (currentPlayerLogic.Player.PlayerId != playerLogic.Player.PlayerId)
				{
					return currentPlayerLogic;
				}
			}
			return null;
		}

		/// <summary>
		/// Changes ctrl in place, so callers must not need its prior state. It stops when the
		/// battle leaves WORKING or after 10 full turns counted from entry, and issues
		/// ProcessAiBuffsEstimationCmd before each logic run.
		/// </summary>
		private void PlayFurther(BattleController ctrl)
		{
			if (ctrl.State == BattleControllerState.FINISHED)
				return;

			var activePlayerLogic = ctrl.ActivePlayer;
			var enemyPlayerLogic = ctrl.Players.Find(delegate(PlayerLogic x) { return x != ctrl.ActivePlayer; });

			var currentFullTurns = ctrl.FullTurnsCount;
			while (ctrl.State == BattleControllerState.WORKING && ctrl.FullTurnsCount - currentFullTurns < 10)
			{
				ctrl.ProcessAiBuffsEstimationCmd();

				do
				{
				} while (!ctrl.ProcessLogic());
			}
		}

		/// <summary>
		/// Scores the position for the maximizer. With deep estimation, it also plays on and
		/// attaches a second score weighted by battle progress.
		/// </summary>
		public Rank EstimateRank(BattleController ctrlForMove, List<AiMoveVariant> madeMoves)
		{
			var myPlayerLogic = ctrlForMove.Players.Find(delegate(PlayerLogic p)
			{
				return p.Player.PlayerId == this._maximizePlayerId;
			});
			var enemyPlayerLogic = FindEnemy(myPlayerLogic);
			var myStrategy = GetStrategy(myPlayerLogic.Player.PlayerId);
			var enemyStrategy = GetStrategy(enemyPlayerLogic.Player.PlayerId);

			// The immediate score must be taken before PlayFurther, because PlayFurther changes
			// ctrlForMove.
			var rank = EstimateRank(ctrlForMove, myPlayerLogic, myStrategy, MyInitialArmyDesc, enemyPlayerLogic, enemyStrategy, EnemyInitialArmyDesc, madeMoves);

			if (DeepEstimationEnabled)
			{
				// Причесывание
				PlayFurther(ctrlForMove);

				// madeMoves is null here so the preferred-cell bonus is not counted a second time.
				var predictedRank = EstimateRank(ctrlForMove, myPlayerLogic, myStrategy, MyInitialArmyDesc, enemyPlayerLogic, enemyStrategy, EnemyInitialArmyDesc, null);
				var currentBattleProgress = rank.MyArmyDesc.BattleProgressInHp;

				// The weight falls as the current HP progress grows. For example, if FastPow(0.5,
				// 4) is 0.0625, the predicted score is multiplied by 0.9375.
				double progressWeight = 1f - MathLib.Math.FastPow(currentBattleProgress, myStrategy.PlayFurtherWeightDecreaseDegree);
				predictedRank.EstimatedValue *= progressWeight;
				rank.Predicted = predictedRank;
			}

			return rank;
		}

		/// <summary>
		/// Returns my power change minus the enemy's, subtracts a penalty when the enemy has lost
		/// nothing, and adds 1 for each path move from a preferred root cell.
		/// </summary>
		public static Rank EstimateRank(BattleController ctrlForMove, PlayerLogic myPlayerLogic, Strategy myStrategy, ArmyDesc myInitialArmyDesc, PlayerLogic enemyPlayerLogic, Strategy enemyStrategy, ArmyDesc enemyInitialArmyDesc, List<AiMoveVariant> madeMoves)
		{
			var myCurrentArmyDesc = ArmyDesc.DescribeArmy(myPlayerLogic, myStrategy, enemyPlayerLogic);
			var enemyCurrentArmyDesc = ArmyDesc.DescribeArmy(enemyPlayerLogic, enemyStrategy, myPlayerLogic);

			bool raiseUpUnitsCountWeight = false;
			bool disableUnitsCount = false;

			// A won battle multiplies my unit count term by 10. Any other finish leaves the enemy's
			// unit count term out.
			if (ctrlForMove.State == BattleControllerState.FINISHED)
			{
				if (ctrlForMove.GetWinnerPlayerId() == myPlayerLogic.Player.PlayerId)
				{
					// Победа
					raiseUpUnitsCountWeight = true;
				}
				else
				{
					disableUnitsCount = true;
				}
			}

			var myBalanceDiff = GetPowerChangeFor(myInitialArmyDesc, myCurrentArmyDesc, myStrategy, raiseUpUnitsCountWeight);
			var enemyBalanceDiff = GetPowerChangeFor(enemyInitialArmyDesc, enemyCurrentArmyDesc, enemyStrategy, false, disableUnitsCount);

			// For example, my change of -3 against an enemy change of -10 gives 7.
			var averageDiff = myBalanceDiff - enemyBalanceDiff;


			// All four enemy counts must be at least their starting values for the 100-point
			// penalty to apply.
			if (enemyCurrentArmyDesc.GetTotalHp() >= enemyInitialArmyDesc.GetTotalHp()
					&& enemyCurrentArmyDesc.UnitsCount >= enemyInitialArmyDesc.UnitsCount
					&& enemyCurrentArmyDesc.WeaponsCount >= enemyInitialArmyDesc.WeaponsCount
					&& enemyCurrentArmyDesc.WallsCount >= enemyInitialArmyDesc.WallsCount
				)
			{
				// Нехорошо!
				averageDiff -= 100;
			}

			if (madeMoves != null)
			{
				// Добавление бонусов за стратегии
				for (int n = 0; n < madeMoves.Count; n++)
				{
					var move = madeMoves[n];
					if (move.SrcCell != null)
					{
						// Moves are credited to their owner's strategy, and a match adds to my
						// score even when the enemy made the move.
						var strategy = enemyStrategy;
						if (move.SrcCell.PlayerLogic.Player.PlayerId == myPlayerLogic.Player.PlayerId)
							strategy = myStrategy;

						if (strategy.PreferredRootCells != null && strategy.PreferredRootCells.Contains(move.SrcCell.CellId))
						{
							averageDiff += 1;
						}
					}
				}
			}

			var rankRecord = new Rank();
			rankRecord.EstimatedValue = averageDiff;
			rankRecord.MyStrategy = myStrategy;
			rankRecord.EnemyStrategy = enemyStrategy;
			rankRecord.MyArmyDesc = myCurrentArmyDesc;
			rankRecord.EnemyArmyDesc = enemyCurrentArmyDesc;
			return rankRecord;
		}


		/// <summary>
		/// Возвращает показатель - сколько % было отыграно до уничтожения армии
		/// </summary>
		public static double GetBattleProgress(ArmyDesc startDesc, ArmyDesc curDesc)
		{
			// For example, a start of 200 HP and a current 50 HP give 0.75. The clamp keeps the
			// result at 0 if HP grew, and a start of zero HP gives 1.
			var hpTotal = startDesc.GetTotalHp();
			if (hpTotal > 0)
			{
				return MathLib.Math.Clamp((double)(1f - ((float)curDesc.GetTotalHp() / hpTotal)), 0d, 1d);
			}
			else
			{
				return 1d;
			}
		}

		/// <summary>
		/// Сравнивает две армии (определены стратегиями) и возвращает, на сколько изменилась мощность флоты относительно стратегии
		/// </summary>
		/// <returns></returns>
		public static double GetPowerChangeFor(ArmyDesc initialArmyDesc, ArmyDesc currentArmyDesc, Strategy strategy, bool raiseUpUnitsCountWeight, bool disableUnitsCount = false)
		{
			var turnChangeImportanceWeight = 1d;
			// For example, 4 turns since the baseline divide the first six terms by 4, while 0 or
			// 1 turns leave them unchanged.
			var difTurns = currentArmyDesc.BattleTurnsCount - initialArmyDesc.BattleTurnsCount;
			if (difTurns > 1)
				turnChangeImportanceWeight /= (float)difTurns;

			var battleProgress = currentArmyDesc.BattleProgressInHp;
			double energyAdvantageWeight = 1f - MathLib.Math.FastPow(battleProgress, strategy.EnergyAdvantageWeightDecreaseDegree);
			double weaponsWeight = 1f - MathLib.Math.FastPow(battleProgress, strategy.WeaponsWeightDecreaseDegree);
			double spellPointsWeight = 1f - MathLib.Math.FastPow(battleProgress, strategy.SpellPointsWeightDecreaseDegree);
			double cooldownSumWeight = 1f - MathLib.Math.FastPow(battleProgress, strategy.CooldownSumWeightDecreaseDegree);
			double buffsSumWeight = 1f - MathLib.Math.FastPow(battleProgress, strategy.BuffsSumWeightDecreaseDegree);
			double strategyWeight = 1f - MathLib.Math.FastPow(battleProgress, strategy.StrategyWeightDecreaseDegree);
			// Walls count for a tenth of the weapons weight in both the HP term and the count
			// term.
			var wallShareInUnitsWeight = 0.1 * weaponsWeight;


			var unitsHpWeight = (turnChangeImportanceWeight
				* strategy.BaseUnitsHpWeight * GetPowerChangeFor(
				initialArmyDesc.UnitsHpTransformed + initialArmyDesc.WeaponsHpTransformed * weaponsWeight + initialArmyDesc.WallsHpTransformed * wallShareInUnitsWeight
				, currentArmyDesc.UnitsHpTransformed + currentArmyDesc.WeaponsHpTransformed * weaponsWeight + currentArmyDesc.WallsHpTransformed * wallShareInUnitsWeight
				));

			var unitsCountWeight = (turnChangeImportanceWeight
				* strategy.BaseUnitsCountWeight * GetPowerChangeFor(
				initialArmyDesc.UnitsCount + initialArmyDesc.WeaponsCount * weaponsWeight + initialArmyDesc.WallsCount * wallShareInUnitsWeight
				, currentArmyDesc.UnitsCount + currentArmyDesc.WeaponsCount * weaponsWeight + currentArmyDesc.WallsCount * wallShareInUnitsWeight
				));

			var energyAdvantageWeightVal = (turnChangeImportanceWeight
				* strategy.BaseEnergyAdvantageWeight * GetPowerChangeFor(
				initialArmyDesc.EnergyAdvantage * energyAdvantageWeight
				, currentArmyDesc.EnergyAdvantage * energyAdvantageWeight
				));

			var spellPointsWeightVal = (turnChangeImportanceWeight
				* strategy.BaseSpellPointsWeight
				* GetPowerChangeFor(initialArmyDesc.SpellPoints, currentArmyDesc.SpellPoints) * spellPointsWeight
				);

			// The term is negated, so growing cooldown sums lower the score.
			var cooldownSumWeightVal = (turnChangeImportanceWeight)
				* strategy.BaseCooldownSumWeight * GetPowerChangeFor(initialArmyDesc.CooldownSum, currentArmyDesc.CooldownSum) * cooldownSumWeight
				* -1d;

			var buffsSumWeightVal = (turnChangeImportanceWeight
				* strategy.BaseBuffRoundsSumWeight * GetPowerChangeFor(initialArmyDesc.BuffRoundsSum, currentArmyDesc.BuffRoundsSum) * buffsSumWeight
				);

			// Unlike the other terms, this one is not divided by the turn distance and uses the
			// current achievement, not a change.
			var strategyWeightVal =(
				strategy.BaseStrategyWeight * currentArmyDesc.StrategyTargetAchieved * strategyWeight
				);

			if (raiseUpUnitsCountWeight)
				unitsCountWeight *= 10d;
			if (disableUnitsCount)
				unitsCountWeight = 0d;

			return unitsHpWeight
				+ unitsCountWeight
				+ energyAdvantageWeightVal
				+ spellPointsWeightVal
				+ cooldownSumWeightVal
				+ buffsSumWeightVal
				+ strategyWeightVal;
		}

		/// <summary>
		/// A zero initial value makes the term 0. For example, 0 to 5 gives 0, while 5 to 0 gives
		/// -5.
		/// </summary>
		private static double GetPowerChangeFor(double initialValue, double currentValue)
		{
			if (initialValue == 0d)
				return 0d;
			return currentValue - initialValue;
		}

		#endregion
	}

}

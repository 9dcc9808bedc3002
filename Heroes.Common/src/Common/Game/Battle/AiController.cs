/*
 * Picks the next battle command for the active player by running a minimax search over the shared
 * battle controller. An optional deep pass first replays each distinct living enemy unit in a
 * scratch copy of the battle for up to ten full turns. It scores each result and turns the scores
 * into per-cell priority weights on the AI's own strategy, and it may also rescale both
 * strategies' hit-point weight. Think then passes both strategies to the solver and converts the
 * chosen move into a command, holding the turn if anything throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Heroes.Common.Operations;
using Heroes.Common.Balance;
using log4net;
using System.Diagnostics;

namespace Heroes.Common.Game.Battle
{
	public class AiController
	{
		private MathLib.Random _randomGenerator;
		private PlayerLogic _playerLogic;
		private BattleController _battleController;
		/// <summary>
		/// Strategy of the controlled side; FindEnemyTargets writes priority cells and the
		/// hit-point weight into it, and every solve in Think receives it.
		/// </summary>
		private Strategy _strategy;
		private Strategy _enemyStrategy;

		public static readonly ILog log = LogManager.GetLogger(typeof(AiController));

		public PlayerLogic PlayerLogic
		{
			get
			{
				return _playerLogic;
			}
		}

		public Strategy Strategy
		{
			get
			{
				return _strategy;
			}
		}

		public AiController(BattlePlayer player, BattleController controller, MathLib.Random random)
		{
			_randomGenerator = random;
			Reinit(player, controller);
		}

		/// <summary>
		/// Looks up this player's logic in the controller by id and replaces both strategies, so
		/// any priority cells or tuned weights from earlier thinking are dropped.
		/// </summary>
		void Reinit(BattlePlayer player, BattleController controller)
		{
			_playerLogic = controller.FindPlayer(player.PlayerId);
			_battleController = controller;

			_strategy = new Strategy(true);
			_enemyStrategy = new Strategy(false);
		}

		/// <summary>
		/// The search is run for the controller's ActivePlayer, not for the stored PlayerLogic; the
		/// three depth arguments go straight to the solver.
		/// </summary>
		public BattleCmdBase Think(bool allowNullResult, bool deepEstimationEnabled, int turnDepth, int recursionDepth, int spellsTurnDepth)
		{
			try
			{
				//recompute strategy
				var myPlayerLogic = _battleController.ActivePlayer;
				var enemyPlayerLogic = _battleController.Players.Find(x => x != _battleController.ActivePlayer);

				// Formats each priority cell as the enemy unit's Edid and its weight, one per
				// line, for the log.
				Func<Dictionary<int, double>, string> printCells = delegate(Dictionary<int, double> cells)
				{
					var b = new StringBuilder();
					foreach (var kv in cells)
						b.AppendLine(string.Format("{0} {1}", enemyPlayerLogic.GetCell(kv.Key).Unit.Edid, kv.Value));
					return b.ToString();
				};

				if (deepEstimationEnabled)
				{
					//compute priority targets
					//this block may take a long time to run when battle is huge
					_strategy.PriorityTargetCell = new Dictionary<int, double>();
					var enemyTargets = FindEnemyTargets();
					if (enemyTargets.targets.Count > 0)
					{
						foreach (var kv in enemyTargets.targets)
							foreach (var cell in enemyPlayerLogic.Cells)
								if (cell.Hp > 0 && cell.Unit == kv.Key)
									_strategy.PriorityTargetCell.Add(cell.CellId, (float)kv.Value);
						log.Info("Ai priority:\n" + string.Format("{0}", printCells(_strategy.PriorityTargetCell)));
					}
				}

				var sw = new Stopwatch();
				sw.Start();
				var solver = new MinimaxSolver();
				solver.DeepEstimationEnabled = deepEstimationEnabled;
				var move = solver.Solve(_battleController, _strategy, _enemyStrategy, turnDepth, recursionDepth, spellsTurnDepth);
				sw.Stop();

				if (deepEstimationEnabled)
				{
					// The 200 ms threshold only switches the log level; the search is never cut
					// short.
					if (sw.Elapsed > TimeSpan.FromMilliseconds(200))
						log.WarnFormat("Ai think depth: {0} iterations: {1} time: {2} too long", solver.RegisteredMaxRecursionDepth, solver.RegisteredIterations, sw.Elapsed);
					else
						log.InfoFormat("Ai think depth: {0} iterations: {1} time: {2}", solver.RegisteredMaxRecursionDepth, solver.RegisteredIterations, sw.Elapsed);
				}

				// Without allowNullResult, a null move reaches ToBattleCmd, throws, and the catch
				// below returns a hold-turn command.
				if (allowNullResult)
					if (move == null)
						return null;

				//print what AI expects
				if (deepEstimationEnabled)
					log.Info(string.Format("BestMoveRank {0} ({1} {2})\n", solver.BestMoveRank.Value, solver.BestMoveRank.EstimatedValue, solver.BestMoveRank.Predicted != null ? solver.BestMoveRank.Predicted.EstimatedValue : 0d)
						+ "MyArmyDesc:\n" + string.Format("{0}\n", ArmyDesc.Print(solver.MyInitialArmyDesc, solver.BestMoveRank.MyArmyDesc))
						+ "EnemyArmyDesc:\n" + string.Format("{0}\n", ArmyDesc.Print(solver.EnemyInitialArmyDesc, solver.BestMoveRank.EnemyArmyDesc))
						+ "MyStrategy:\n" + string.Format("{0}\n", solver.MyStrategy)
						+ "EnemyStrategy:\n" + string.Format("{0}\n", solver.EnemyStrategy)
					);

				return move.ToBattleCmd();
			}
			catch (Exception exc)
			{
				log.Error("Ai think error", exc);
				return new BattleCmdHoldTurn();
			}
		}

		struct TargetsResult
		{
			public Dictionary<Unit, double> targets;
		}

		/// <summary>
		/// Scores every distinct living enemy unit by simulating the battle around it, and derives
		/// a hit-point weight from the average damage per turn.
		/// </summary>
		TargetsResult FindEnemyTargets()
		{
			var sw = new Stopwatch();
			sw.Start();

			var enemyPlayer = _battleController.Players.Find(x => x != _battleController.ActivePlayer);
			var enemyUnits = new List<Unit>();
			foreach (var cell in enemyPlayer.Cells)
				if (cell.Hp > 0)
					if (cell.Unit != null)
						enemyUnits.Add(cell.Unit);

			var result = new TargetsResult();
			result.targets = new Dictionary<Unit, double>();
			double avgDamageDealingTurns = 0;
			int avgDamageDealingTurnsCalculations = 0;
			// One scratch controller is reused; LoadFrom at the start of each iteration means
			// every unit's run begins from the live battle state, not from where the previous run
			// ended.
			var newCtrl = new BattleController(true);
			foreach (var unit in enemyUnits.Distinct())
			{
				newCtrl.LoadFrom(_battleController);
				newCtrl.EnableMaximumPerformanceForAiComputation = true;
				var myPlayerLogic = newCtrl.ActivePlayer;
				var enemyPlayerLogic = newCtrl.Players.Find(x => x != newCtrl.ActivePlayer);
				var myStr = new Strategy(true);
				myStr.IgnoreDestCells = new List<int>();
				// The unit's cells go into myStr.IgnoreDestCells and, with the enemy's spell
				// cells, into enemyStr.PreferredRootCells, shaping how each side plays this run.
				myStr.IgnoreDestCells.AddRange(enemyPlayerLogic.Cells.Where(x => x.Hp > 0 && x.Unit == unit).Select(x => x.CellId));

				var enemyStr = new Strategy(false);
				enemyStr.PreferredRootCells = new List<int>();
				enemyStr.PreferredRootCells.AddRange(enemyPlayerLogic.Cells.Where(x => x.Hp > 0 && x.Unit == unit).Select(x => x.CellId));
				enemyStr.PreferredRootCells.AddRange(enemyPlayerLogic.SpellCells.Select(x=>x.Value.CellId));

				var myArmyBefore = ArmyDesc.DescribeArmy(myPlayerLogic, myStr, enemyPlayerLogic);
				var enemyArmyBefore = ArmyDesc.DescribeArmy(enemyPlayerLogic, enemyStr, myPlayerLogic);
				var startTurnsCount = newCtrl.FullTurnsCount;

				try
				{
					// Both sides are played by the solver (turn depth 0, recursion 2, spells 0)
					// until the battle leaves WORKING or ten full turns pass; ProcessLogic is
					// repeated until it returns true.
					while (newCtrl.State == BattleControllerState.WORKING && newCtrl.FullTurnsCount - startTurnsCount < 10)
					{
						var solver = new MinimaxSolver();
						solver.WeaponsSolvingEnabled = true;
						var move = solver.Solve(newCtrl, newCtrl.ActivePlayer == myPlayerLogic ? myStr : enemyStr, newCtrl.ActivePlayer == myPlayerLogic ? enemyStr : myStr, 0, 2, 0);
						newCtrl.ProcessCmd(newCtrl.ActivePlayer.Player.PlayerId, move.ToBattleCmd());
						while(!newCtrl.ProcessLogic());
					}
					int turnsCount = newCtrl.FullTurnsCount - startTurnsCount;
					// Clamped to 1 so the divisions below never divide by zero when the battle
					// ends within the first turn.
					if (turnsCount == 0)
						turnsCount = 1;
					// The overrides are cleared so the final estimate is scored with the plain
					// strategies.
					myStr.IgnoreDestCells = null;
					enemyStr.PreferredRootCells = null;
					var rank = MinimaxSolver.EstimateRank(newCtrl, myPlayerLogic, myStr, myArmyBefore, enemyPlayerLogic, enemyStr, enemyArmyBefore, null);
					// Rank is spread per turn, e.g. a value of 6 over 3 turns stores 2.
					result.targets[unit] = rank.Value / turnsCount;

					Func<ArmyDesc, ArmyDesc, int> diffHp = delegate(ArmyDesc descBefore, ArmyDesc descAfter){
						return descBefore.GetTotalHp() - descAfter.GetTotalHp();
					};
					// Damage is the larger hit-point loss of either side; only runs with positive
					// damage enter the average.
					int damageDealt = Math.Max(diffHp(myArmyBefore, rank.MyArmyDesc), diffHp(enemyArmyBefore, rank.EnemyArmyDesc));
					if (damageDealt > 0)
					{
						avgDamageDealingTurns += (double)damageDealt / turnsCount;
						++avgDamageDealingTurnsCalculations;
					}

				}
				catch (Exception exc)
				{
					log.Fatal("can't solve unit in FindEnemyTargets", exc);
				}
			}
			if (avgDamageDealingTurnsCalculations > 0)
				avgDamageDealingTurns /= avgDamageDealingTurnsCalculations;
			// E.g. an average of 4 hp per turn sets both weights to 0.25; averages of 1 or less
			// leave the weights unchanged.
			if (avgDamageDealingTurns > 1)
			{
				_strategy.BaseUnitsHpWeight = 1 / avgDamageDealingTurns;
				_enemyStrategy.BaseUnitsHpWeight = 1 / avgDamageDealingTurns;
			}
			if (result.targets.Count > 0)
			{
				// Rescales so the lowest score becomes 1: values 2, 5 and 8 give min 2 and total
				// 9, hence 1, 0.667 and 0.333; if all values are equal the total is 0 and the raw
				// scores are kept.
				var min = result.targets.Select(x => x.Value).Min();
				double total = result.targets.Select(x => x.Value - min).Sum();
				if (total != 0)
					foreach (var key in result.targets.Keys.ToList())
						result.targets[key] = 1 - (result.targets[key] - min) / total;
			}
			sw.Stop();
			if (sw.Elapsed > TimeSpan.FromMilliseconds(200))
				log.WarnFormat("Ai FindEnemyDamageDealers time: {0} too long", sw.Elapsed);
			else
				log.InfoFormat("Ai FindEnemyDamageDealers time: {0}", sw.Elapsed);
			return result;
		}
	}
}

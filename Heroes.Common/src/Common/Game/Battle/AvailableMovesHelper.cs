/*
 * Enumerates the moves the AI can consider for the active player, trimming near-identical ones so
 * fewer branches need evaluating. AiState carries the battle controller, a shuffled visiting order
 * for cell slots and the strategy. GetAvailableUnitMoves and GetAvailableSpellMoves pick the
 * source cells and call GetAvailableMoves for each one. GetAvailableMoves checks every target
 * against the grid's cast, skill and attack rules, keeps one move per distinct-looking target, and
 * narrows the list with FilterByPriority. Similarity is judged by SimilarCell snapshots collected
 * in lists by CheckSimilarAndAddUniqueToBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Operations;
using log4net;
using MathLib;

namespace Heroes.Common.Game.Battle
{
    public class AvailableMovesHelper
    {
        public static readonly ILog log = LogManager.GetLogger(typeof(AvailableMovesHelper));

        /// <summary>
        /// Snapshot of a cell's unit plus its health and energy fractions, used to compare cells
        /// for near-duplicates.
        /// </summary>
        public struct SimilarCell
        {
            public BattleCell Cell;
            public float HealthPercent;
            public float EnergyPercent;
            
            public SimilarCell(BattleCell cell)
            {
                Cell = cell;
                // Health is measured against the cell's OriginalHp; cells without energy capacity
                // get an energy fraction of 0.
                HealthPercent = (float)Cell.Hp / Cell.OriginalHp;
                if (cell.Unit != null && Cell.Unit.BalanceData.EnergyCapacity > 0)
                {
                    EnergyPercent = (float)Cell.Energy / Cell.Unit.BalanceData.EnergyCapacity;
                }
                else
                {
                    EnergyPercent = 0;
                }
            }
        }

        /// <summary>
        /// Returns true if a similar cell is already in the list; otherwise appends the tested cell
        /// and returns false, so on a miss the new entry is always the last element.
        /// </summary>
        public static bool CheckSimilarAndAddUniqueToBack(List<SimilarCell> cells, BattleCell cellToTest, bool forceSplashersToBeUnique)
        {
            var testSimilarCell = new SimilarCell(cellToTest);
            bool found = false;
            for (int i = 0; i < cells.Count; ++i)
            {
                var tmpCell = cells[i];
                // Cells count as similar only with the same balance Id and the same buff count,
                // and, when both have buffs, the same skill on their first buff.
                if (tmpCell.Cell.Unit.BalanceData.Id == testSimilarCell.Cell.Unit.BalanceData.Id
                    && tmpCell.Cell.BuffsCount == cellToTest.BuffsCount
                    && (tmpCell.Cell.BuffsCount <= 0 || cellToTest.BuffsCount <= 0
                    || tmpCell.Cell.Buffs.First().Skill == testSimilarCell.Cell.Buffs.First().Skill))
                {
                    // When forceSplashersToBeUnique is set, only entries whose unit splashes by
                    // Cell can match, so units with any other splash type are never treated as
                    // duplicates.
                    if (!forceSplashersToBeUnique || tmpCell.Cell.Unit.BalanceData.SplashDamageType == SplashDamageType.Cell)
                    {
                        // Energy fractions must agree within 0.01 and health fractions must differ
                        // by less than 0.2: 0.55 and 0.70 health match, 0.5 and 0.7 do not.
                        if (System.Math.Abs(tmpCell.EnergyPercent - testSimilarCell.EnergyPercent) <= 0.01f
                         && System.Math.Abs(tmpCell.HealthPercent - testSimilarCell.HealthPercent) < 0.2f)
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }
            if (!found)
            {
                cells.Add(testSimilarCell);
            }
            return found;
        }
        /// <summary>
        /// Per-search context; CellsShuffle is a permutation of slot indices used to visit cells in
        /// random order.
        /// </summary>
        public struct AiState
        {
            public Battle.BattleController BattleController;
            public int[] CellsShuffle;
            public Strategy Strategy;

            /// <summary>
            /// Starts from the identity order 0..n-1 over the army slot count and shuffles it only
            /// when a random source is given, so a null rnd gives a fixed, repeatable order.
            /// </summary>
            public static AiState Create(BattleController btlController, MathLib.Random rnd)
            {
                AiState state = new AiState();
                state.BattleController = btlController;
                state.CellsShuffle = new int[Balance.Balance.ArmySlotsBalance.Cells.Count];
                for(int i = 0; i < Balance.Balance.ArmySlotsBalance.Cells.Count; ++i)
                {
                    state.CellsShuffle[i] = i;
                }
                if (rnd != null)
                    state.CellsShuffle.Shuffle(rnd);
                return state;
            }

            /// <summary>
            /// Maps a loop index through the permutation. The permutation is sized to the army slot
            /// count, so each cells array passed here must be exactly that long for every index to
            /// stay in range.
            /// </summary>
            public BattleCell GetShuffledCell(BattleCell[] cells, int i)
            {
                return cells[CellsShuffle[i]];
            }
        }

        /// <summary>
        /// Collects moves for one source cell, which may be a unit cell or a spell cell.
        /// </summary>
        public static List<AiMoveVariant> GetAvailableMoves(AiState state, IBattleCell srcCell)
        {
            var btlController = srcCell.PlayerLogic.BattleController;
            var moves = new List<AiMoveVariant>();
            var similarMoves = new List<SimilarCell>();
            // Deduplication is keyed on the target cell, and a target always matches its own
            // snapshot, so only the first move found for each target survives: a castable spell
            // skill first, then a unit skill, then a plain attack.
            Action<AiMoveVariant> checkAndAdd = move =>
            {
                if (!CheckSimilarAndAddUniqueToBack(similarMoves, move.TargetCell, false))
                    moves.Add(move);
            };

            var castCell = srcCell as BattleCell;
            // A unit still cooling down has no moves; spell cells are not BattleCells and skip
            // this check.
            if (castCell != null && castCell.Cooldown > 0)
            {
                return moves;
            }
            foreach (var player in btlController.Players)
            {
                for (int i_cell = 0; i_cell < player.Cells.Length; ++i_cell)
                {
                    var cell = state.GetShuffledCell(player.Cells, i_cell);
                    if (cell.Unit == null)
                        continue;
                    // A living fortification can be targeted only if some living cell stands in
                    // front of it.
                    if (cell.Hp > 0 && cell.Unit.BalanceData.UnitType == UnitType.Fortification) // Wall-up
                    {
                        bool targetHasFrontAlive = false;
                        for ( int x = 1; ; ++x )
                        {
                            // Walks forward along Y from the wall until GetCell returns null,
                            // stopping at the first living cell.
                            var frontCell = player.GetCell(new Vector2di(cell.SlotBalance.X, cell.SlotBalance.Y + x));
                            if (frontCell == null)
                                break;
                            if(frontCell.Hp > 0)
                            {
                                targetHasFrontAlive = true;
                                break;
                            }
                        }
                        if (!targetHasFrontAlive)
                            continue;
                    }
                    for (int i_skill = 0; i_skill < srcCell.Unit.BalanceData.Skills.Length; ++i_skill)
                    {
                        var skill = srcCell.Unit.BalanceData.Skills[i_skill];
                        if (btlController.Grid.CanCastSpell(srcCell, cell, skill))
                        {
                            bool spawnsUnit = false;
                            for (int i = 0; i < skill.Effects.Length; ++i)
                            {
                                if (!string.IsNullOrEmpty(skill.Effects[i].SpawnUnit))
                                {
                                    spawnsUnit = true;
                                    break;
                                }
                            }
                            // Skills whose effects spawn a unit are not offered as spell casts,
                            // though the unit-skill check below can still add them.
                            if (!spawnsUnit)
                                checkAndAdd(new AiMoveVariant(srcCell, skill, cell));
                        }
                        if (btlController.Grid.CanUseUnitSkill(srcCell, cell, skill))
                        {
                            checkAndAdd(new AiMoveVariant(srcCell, skill, cell));
                        }
                    }
                    if (btlController.Grid.CanAttack(srcCell, cell))
                    {
                        checkAndAdd(new AiMoveVariant(srcCell, null, cell));
                    }
                }
            }
            // The priority filter runs on the deduplicated list, so it works only with the moves
            // that survived.
            moves = FilterByPriority(moves);
            return moves;
        }

        /// <summary>
        /// Spell moves exist only while no unit cell is active and the active player has spells
        /// available.
        /// </summary>
        public static List<AiMoveVariant> GetAvailableSpellMoves(AiState state, Func<IBattleCell, bool> filter = null)
        {
            if (filter == null)
            {
                filter = x => true;
            }
            var moves = new List<AiMoveVariant>();
            if (state.BattleController.ActiveCell == null && state.BattleController.ActivePlayer.SpellsAvailable > 0)
            {
                foreach (var spellCell in state.BattleController.ActivePlayer.SpellCells.Values)
                {
                    if (!filter(spellCell))
                        continue;
                    moves.AddRange(GetAvailableMoves(state, spellCell));
                }
            }
            return moves;
        }

        /// <summary>
        /// Gathers moves for the active player's living cells, or for the active cell alone when
        /// one is set.
        /// </summary>
        public static List<AiMoveVariant> GetAvailableUnitMoves(AiState state, Func<IBattleCell, bool> filter = null)
        {
            if (filter == null)
            {
                filter = x => true;
            }
            var moves = new List<AiMoveVariant>();
            var similarMoves = new List<SimilarCell>();
            for (int i_cell = 0; i_cell < state.BattleController.ActivePlayer.Cells.Length; ++i_cell)
            {
                var cell = state.GetShuffledCell(state.BattleController.ActivePlayer.Cells, i_cell);
                if (state.BattleController.ActiveCell != null && state.BattleController.ActiveCell != cell)
                    continue;
                if (cell.Hp == 0 || !filter(cell))
                    continue;
                // A unit that looks like one already handled is skipped, since its moves would be
                // near copies.
                if (CheckSimilarAndAddUniqueToBack(similarMoves, cell, false))
                    continue;
                var cellMoves = GetAvailableMoves(state, cell);
                // If this unit has no moves, its snapshot (the last entry, added just above) is
                // removed so a similar unit later in the order still gets a chance.
                if (cellMoves.Count == 0)
                    similarMoves.RemoveAt(similarMoves.Count - 1);
                moves.AddRange(cellMoves);
            }
            return moves;
        }

        /// <summary>
        /// Takes the priority list of the first move's source unit; all moves come from one source,
        /// so that unit stands for the whole list.
        /// </summary>
        private static List<AiMoveVariant> FilterByPriority(List<AiMoveVariant> moves)
        {
            if (moves.Count == 0)
                return moves;
            IBattleCell cell = moves[0].SrcCell;
            for (int i = 0; i < cell.Unit.BalanceData.PriorityTargets.Length; ++i)
            {
                var target = cell.Unit.BalanceData.PriorityTargets[i];
                // A move matches a priority when its target's balance Type or UnitType equals the
                // entry's; the first entry with any match decides the result, and with no match
                // the list is returned unchanged.
                var filtered = moves.Where(x => x.TargetCell.Unit.BalanceData.Type == target.Type
                    || x.TargetCell.Unit.BalanceData.UnitType == target.UnitType).ToList();
                if(filtered.Count > 0)
                {
                    return filtered;
                }
            }
            return moves;
        }

    }
}

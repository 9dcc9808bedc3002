/*
 * Runs a full AI-versus-AI battle between two randomly generated armies and returns its log.
 * RandomBattle asks GenerateSquad for an attacker squad and a defender squad, optionally walling
 * the defender and adding weapons to both. It then registers both sides with a fresh
 * BattleSimulator, turns on AI for each side, gives the attacker priority and starts the battle.
 * GenerateSquad fills balance slots by coin flip and draws each unit through GetRandomUnit, so all
 * randomness comes from the one Random passed to the constructor.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.Balance;
using Heroes.Common.Game.Battle.BattleType;
using Heroes.Common.Game.Map;

namespace Heroes.Common.Game.Battle {
    public class BattleTester {
        /// <summary>
        /// Serves both as the gold the defender can be looted for and as the retry limit in
        /// GetRandomUnit.
        /// </summary>
        private const int TotallyMaxMoves = 1000;
        private readonly Random _rnd;

        /// <summary>
        /// Replaced on every RandomBattle call, so only the latest battle's simulator is kept.
        /// </summary>
        private BattleSimulator _battleSimulator;

        public BattleTester(Random rnd) {
            _rnd = rnd;
        }

        public BattleLog RandomBattle(bool withFort, bool withWeapons) {
            var maxIter = 0;
            var lootStorage = new ItemStorage();
            // The defender carries 1000 gold for the other side to loot.
            lootStorage.Add(CurrencyItem.Gold, TotallyMaxMoves);
            var genattackerArmy = GenerateSquad(false, withWeapons);
            var genDefenderArmy = GenerateSquad(withFort, withWeapons);

            _battleSimulator = new BattleSimulator(new PveBattle(), maxIter, null);

            var attacker = new BattlePlayer(1, false, 0);
            attacker.OriginalArmy = genattackerArmy.Squad;
            attacker.AvailableUnits = genattackerArmy.Magic;
            _battleSimulator.RegisterPlayer(attacker);
            _battleSimulator.EnableAi(attacker.PlayerId, true);

            var defender = new BattlePlayer(2, false, 0);
            defender.OriginalArmy = genDefenderArmy.Squad;
            defender.AvailableUnits = genDefenderArmy.Magic;
            defender.GrabbableLoot = lootStorage;
            defender.RewardLoot = new ItemStorage();
            _battleSimulator.RegisterPlayer(defender);
            _battleSimulator.EnableAi(defender.PlayerId, true);

            // Priority goes to the attacker, which the turn logic treats as the side that acts
            // first.
            _battleSimulator.PriorityPlayer = attacker;
            _battleSimulator.PrepareAndStart(() => { });

            return _battleSimulator.BattleController.Log;
        }

        /// <summary>
        /// Pairs a generated squad with the list handed to BattlePlayer.AvailableUnits.
        /// </summary>
        struct GeneratedArmy {
            public ArmySquad Squad;
            public List<Unit> Magic;
        }

        private GeneratedArmy GenerateSquad(bool includeFort, bool includeWeapons) {
            var sq = new ArmySquad();
            var spells = new List<Unit>();
            // Level 1 wall units occupy cells 0 to 4 before the random filling, and their Count of
            // 1 makes the loop below skip those cells.
            if (includeFort) {
                const int wallLevel = 1;
                var wallName = Balance.Balance.UnitsBalance.WallName + "_" + wallLevel;
                for (var i = 0; i < 5; i++) {
                    sq.SetCellData(i, new BuildQueueElem() {
                        Item = new Unit(wallName),
                        Count = 1
                    });
                }
            }
            foreach (var slot in Balance.Balance.ArmySlotsBalance.Cells) {
                // Each slot that is still empty is filled with probability one half, because
                // Next(2) returns 0 or 1.
                if (sq.GetCellData(slot.Id).Count == 0 && _rnd.Next(2) == 0) {
                    // Flags are tested in the order Big, Small, Spell, so a slot carrying several
                    // flags gets the first match. A Big slot stays empty when weapons are off
                    // rather than falling through to Small.
                    if ((slot.Type & ArmySlotType.Big) != 0)
                    {
                        if (includeWeapons)
                        {
                            sq.SetCellData(slot.Id, new BuildQueueElem() {
                                Item = new Unit(GetRandomUnit(UnitType.Weapon).Edid),
                                Count = 1
                            });
                        }
                    } else if ((slot.Type & ArmySlotType.Small) != 0) {
                        var b = GetRandomUnit(UnitType.Unit);
                        var cnt = 1;
                        sq.SetCellData(slot.Id, new BuildQueueElem() {
                            Item = new Unit(b.Edid),
                            Count = cnt
                        });
                    } else if ((slot.Type & ArmySlotType.Spell) != 0) {
                        var b = GetRandomUnit(UnitType.Spell);
                        var cnt = 1;
                        sq.SetCellData(slot.Id, new BuildQueueElem() {
                            Item = new Unit(b.Edid),
                            Count = cnt
                        });
                    }
                }
            }
            return new GeneratedArmy() {Squad = sq, Magic = spells};
        }

        /// <summary>
        /// Picks random balance entries until one whose UnitType shares a flag with the requested
        /// type turns up, trying at most 1000 times before throwing. A balance table with no such
        /// unit always ends in the exception.
        /// </summary>
        private UnitBalanceData GetRandomUnit(UnitType unitType) {
            for (var i = 0; i < TotallyMaxMoves; i++) {
                var b = Balance.Balance.UnitsBalance.Data[_rnd.Next(Balance.Balance.UnitsBalance.Data.Count)];
                if ((b.UnitType & unitType) != 0) {
                    return b;
                }
            }
            throw new Exception("can't get random unit");
        }
    }
}

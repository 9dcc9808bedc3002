/*
 * Loads the shipped balance data in the constructor, then checks what a server-side Player built
 * from it holds. The checks cover the new profile's maps, starting gold and armies, a unit
 * research reachable through the map's net objects, and the first PvE map's state. A seeded random
 * battle must also run past turn zero. xUnit makes a new instance for each test, so each test
 * loads the data again and builds its own Player, and no profile state carries between tests.
 */
using System;
using System.IO;
using System.Linq;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Xunit;

namespace Heroes.Tests
{
    /// <summary>
    /// The shipped game data (Heroes.Common/data), loaded as the server loads it, makes a new
    /// player's profile.
    /// </summary>
    public class GameDataTests
    {
        /// <summary>
        /// Runs before every test, so the balance read by the profile and barracks tests below is
        /// loaded fresh each time.
        /// </summary>
        public GameDataTests()
        {
            Game.LoadData();
        }

        [Fact]
        public void TheShippedDataMakesANewPlayersCastleAndTerritory()
        {
            // A new profile as the server stand-in makes it.
            var p = new Heroes.GameServer.Player(1, "p", Time.FromSeconds(1700000000)).Profile;
            // Moves the profile's clock 60 seconds past its creation time (1700000060 −
            // 1700000000), so the checks read the profile after one update rather than at
            // creation.
            p.Update(Time.FromSeconds(1700000060));

            Assert.NotNull(p.MapManager.HomeTown);
            Assert.NotNull(p.MapManager.Fort);
            Assert.NotNull(p.MapManager.Arena);
            Assert.NotNull(p.MapManager.ClanCastle);
            Assert.True(p.Capacity.GetItemCount(CurrencyItem.Gold) > 0);
            // Capacity only has to be positive, but the starting gold must be exactly 500 from the
            // shipped data.
            Assert.Equal(500, p.Items.GetItemCount(CurrencyItem.Gold));
            Assert.NotNull(p.DonatedArmy);
            Assert.True(((IArmy)p.GetArmyComponent<RaidArmyComponent>()).GetArmyCapacity() > 0);
            Assert.Equal(2, p.GetArmy<RaidArmyComponent>().GetUnitsCount());
            // Cell 0 of the fort army must hold a Unit whose Edid is wall_1; the cast throws if
            // that cell holds another item type.
            Assert.Equal("wall_1", ((Unit)p.GetArmy<FortArmyComponent>().GetCellData(0).Item).Edid);
            // Single throws unless exactly one castle-map object has a
            // ResourceProductionComponent, so a second producer or none fails before the boost is
            // checked.
            Assert.NotNull(p.MapManager.CastleMap.NetManager.NetObjects.Single(o => o.GetComponent<ResourceProductionComponent>() != null).GetComponent<BoostComponent>());
            Assert.NotNull(p.GetArmyComponent<BattleSequenceComponent>());

            // Takes the first unlocked upgrade that still has a level above its current one; First
            // throws if the data offers none, and its UpgNetId must resolve in the map's net
            // object index.
            var research = p.GetAvailableUnitsUpgrades().Values.First(u => u.Unlocked && u.MaxLevel > u.UnitBalanceData.Level);
            Assert.NotNull(p.MapManager.NetManagerIndex.FindObject(research.UpgNetId));

            Assert.NotNull(p.PveMapsStates.GetPveMapState(0).BalanceData);
            // Point 1001 of PvE map 0 must be open to a new player.
            Assert.Equal(PointState.Available, p.PveMapsStates.GetPveMapState(0).GetPointState(1001));
            Assert.NotNull(p.MapManager.TerritoryMap.NetManager.NetObjects.Single(o => o.GetComponent<PredefinedArmyComponent>() != null)
                .GetComponent<PredefinedArmyComponent>().Army);
        }

        [Fact]
        public void TheBarracksUnlockTheirUnitsForResearch()
        {
            var p = new Heroes.GameServer.Player(1, "p", Time.FromSeconds(1700000000)).Profile;
            // Level 1 barracks data from the shared map-object balance; its UnitsUnlock entries
            // are unit type names.
            var barracks = Balance.MapObjectsCommonBalance.GetData("barracks", 1);

            // TypeLevelVisualizer shows the research button only for level 1 unlocks without "_1"
            Assert.DoesNotContain(barracks.UnitsUnlock, u => u.Contains("_1"));
            var upgrades = p.GetAvailableUnitsUpgrades();
            foreach (string type in new[] { "swordsman", "archer", "fireball" })
            {
                // Each of the three types must be unlocked at level 1 with room for one more level
                // (MaxLevel 2).
                Assert.True(upgrades[type].Unlocked);
                Assert.Equal(2, upgrades[type].MaxLevel);
                Assert.Equal(1, upgrades[type].UnitBalanceData.Level);
            }
        }

        [Fact]
        public void ARandomBattleWithWeaponsIsFought()
        {
            // with this seed a Big slot draws a weapon
            var log = new Heroes.Common.Game.Battle.BattleTester(new Random(1)).RandomBattle(true, true);

            // A turn number above zero shows the battle advanced past its start.
            Assert.True(log.CurrentTurnNumber > 0);
        }
    }
}

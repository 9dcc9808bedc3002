using System;
using System.Linq;
using Heroes.Client.NetworkClient;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Xunit;

namespace Heroes.Tests
{
    /// <summary>
    /// The profile jobs, each from sign-in through NetworkConnection against the server stand-in:
    /// the change shows on the client's profile and on the server's copy.
    /// </summary>
    public class ProfileJobTests : IDisposable
    {
        private readonly Game _game = new Game();
        private readonly Game.Client _me;

        public ProfileJobTests()
        {
            _me = _game.SignIn("me");
        }

        public void Dispose()
        {
            _game.Dispose();
        }

        private PrivateProfile Mine
        {
            get { return _me.Connection.PrivateProfile; }
        }

        /// <summary>
        /// The last building of the type on the map; of the storages, the one not built yet.
        /// </summary>
        private static NetworkObject Building(PrivateProfile profile, string type)
        {
            return profile.MapManager.CastleMap.NetManager.NetObjects.Last(o => o.GetComponent<TypeLevelComponent>().BalanceData.Type == type);
        }

        private static int Level(PrivateProfile profile, string type)
        {
            return Building(profile, type).GetComponent<TypeLevelComponent>().BalanceData.Level;
        }

        private static int Gold(PrivateProfile profile)
        {
            return profile.Items.GetItemCount(CurrencyItem.Gold);
        }

        private static int Premium(PrivateProfile profile)
        {
            return profile.Items.GetItemCount(CurrencyItem.Premium);
        }

        [Fact]
        public void SignInEntersTheGameWithTheServersProfile()
        {
            Assert.True(_me.Connection.IsReady);
            Assert.Equal(NetworkConnectionState.Connected, _me.Connection.GetState());
            Assert.Equal(_me.OnServer.Public.Id, _me.Connection.PublicProfile.Id);
            Assert.Equal(Gold(_me.OnServer.Profile), Gold(Mine));
            Assert.NotNull(Mine.MapManager.HomeTown);
            Assert.Equal(_me.OnServer.Profile.Capacity.GetItemCount(CurrencyItem.Gold), Mine.Capacity.GetItemCount(CurrencyItem.Gold));
        }

        [Fact]
        public void BuildAndUpgradeABuilding()
        {
            int gold = Gold(Mine);
            _me.Execute(new StartUpgradeRequest { Id = Building(Mine, "gold_storage").NetId },
                server => Building(server.Profile, "gold_storage").GetComponent<UpgradeBuildingComponent>() != null);
            Assert.Equal(gold - 100, Gold(Mine));
            Assert.Equal(gold - 100, Gold(_me.OnServer.Profile));

            _me.Wait(61);
            _me.Sync();
            Assert.Equal(1, Level(Mine, "gold_storage"));
            Assert.Equal(1, Level(_me.OnServer.Profile, "gold_storage"));
        }

        [Fact]
        public void UpgradeInstantlyForPremium()
        {
            var request = new StartUpgradeRequest { Id = Building(Mine, "town_hall").NetId };
            ItemStorage price;
            ItemStorage extraSlot;
            System.Collections.Generic.List<ContractBase> active;
            request.ComputePrices(_me.Connection, out price, out extraSlot, out active);
            request.InstantPrice = ContractBase.ComputeInstantPrice(price, Time.FromSeconds(600));
            int premium = Premium(Mine);

            _me.Execute(request, server => Level(server.Profile, "town_hall") == 2);
            Assert.Equal(2, Level(Mine, "town_hall"));
            Assert.Equal(premium - request.InstantPrice.GetItemCount(CurrencyItem.Premium), Premium(_me.OnServer.Profile));
        }

        [Fact]
        public void ASecondUpgradeNeedsTheExtraSlot()
        {
            _me.Execute(new StartUpgradeRequest { Id = Building(Mine, "gold_storage").NetId }, server => true);
            var second = new StartUpgradeRequest { Id = Building(Mine, "gold_mine").NetId };
            Assert.Throws<NeedExtraSlotException>(() => _me.Connection.Protocol.ExecuteSharedOperation(second));

            ItemStorage price;
            ItemStorage extraSlot;
            System.Collections.Generic.List<ContractBase> active;
            second.ComputePrices(_me.Connection, out price, out extraSlot, out active);
            second.ExtraSlotPrice = extraSlot;
            _me.Execute(second, server => Building(server.Profile, "gold_mine").GetComponent<UpgradeBuildingComponent>() != null);
            Assert.Equal(1, Building(Mine, "gold_mine").GetComponent<UpgradeBuildingComponent>().SlotId);
        }

        [Fact]
        public void FinishATimerNowAndCancelAnother()
        {
            _me.Execute(new StartUpgradeRequest { Id = Building(Mine, "gold_storage").NetId }, server => true);
            int premium = Premium(Mine);
            _me.Execute(new ForceFinishContractRequest { Id = Building(Mine, "gold_storage").NetId, ComponentType = typeof(UpgradeBuildingComponent) },
                server => Level(server.Profile, "gold_storage") == 1);
            Assert.Equal(1, Level(Mine, "gold_storage"));
            Assert.True(Premium(Mine) < premium);

            int gold = Gold(Mine);
            _me.Execute(new StartUpgradeRequest { Id = Building(Mine, "gold_mine").NetId }, server => true);
            _me.Execute(new CancelContractRequest { Id = Building(Mine, "gold_mine").NetId, ComponentType = typeof(UpgradeBuildingComponent) },
                server => Building(server.Profile, "gold_mine").GetComponent<UpgradeBuildingComponent>() == null);
            Assert.Null(Building(Mine, "gold_mine").GetComponent<UpgradeBuildingComponent>());
            Assert.Equal(gold - 50, Gold(Mine));
            Assert.Equal(gold - 50, Gold(_me.OnServer.Profile));
        }

        [Fact]
        public void BoostAndCollectProduction()
        {
            var mine = Building(Mine, "gold_mine");
            int premium = Premium(Mine);
            _me.Execute(new ActivateBoostRequest { Id = mine.NetId }, server => Premium(server.Profile) < premium);
            Assert.True(mine.GetComponent<BoostComponent>().BoostEndTime > Mine.CurrentThinkTime);

            var produced = mine.GetComponent<ResourceProductionComponent>().Amount.Clone();
            int gold = Gold(Mine);
            _me.Execute(new CollectResourcesRequest { Id = mine.NetId, Amount = produced }, server => Gold(server.Profile) > gold);
            Assert.Equal(gold + produced.GetItemCount(CurrencyItem.Gold), Gold(Mine));
            Assert.Equal(Gold(Mine), Gold(_me.OnServer.Profile));
        }

        [Fact]
        public void AnUpgradeWithoutTheMoneyIsRefusedOnBothSides()
        {
            Assert.True(Mine.Spend("test", new ItemStorage(CurrencyItem.Gold, Gold(Mine))));
            Assert.Throws<NotEnoughResources>(() => _me.Connection.Protocol.ExecuteSharedOperation(new StartUpgradeRequest { Id = Building(Mine, "gold_mine").NetId }));
            _me.Sync();
            Assert.Null(Building(_me.OnServer.Profile, "gold_mine").GetComponent<UpgradeBuildingComponent>());
            Assert.Equal(500, Gold(_me.OnServer.Profile));
        }
    }
}

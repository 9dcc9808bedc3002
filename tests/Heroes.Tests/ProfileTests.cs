using System.Linq;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Operations;
using Heroes.GameServer;
using Xunit;

namespace Heroes.Tests
{
    /// <summary>
    /// A new player's profile, made by the server stand-in from the shipped data, with the shared
    /// operations executed in the server's game context of that player.
    /// </summary>
    public class ProfileTests
    {
        private static readonly Time Start = Time.FromSeconds(1700000000);
        private readonly Player _player;

        public ProfileTests()
        {
            Game.LoadData();
            _player = new Player(1, "p", Start);
        }

        private PrivateProfile Profile
        {
            get { return _player.Profile; }
        }

        private NetworkObject Building(string type)
        {
            return Profile.MapManager.CastleMap.NetManager.NetObjects.First(o => o.GetComponent<TypeLevelComponent>().BalanceData.Type == type);
        }

        [Fact]
        public void AnUpgradeTakesItsPriceAndRaisesTheLevelWhenItsTimeIsUp()
        {
            var mine = Building("gold_mine");
            int gold = Profile.Items.GetItemCount(CurrencyItem.Gold);

            Assert.Equal(ErrorCode.Ok, new StartUpgradeRequest { Id = mine.NetId }.Execute(_player).Code);
            Assert.Equal(gold - 100, Profile.Items.GetItemCount(CurrencyItem.Gold));
            Assert.NotNull(mine.GetComponent<UpgradeBuildingComponent>());

            Profile.Update(Start + Time.FromSeconds(60));
            Assert.Equal(1, mine.GetComponent<TypeLevelComponent>().BalanceData.Level);
            Profile.Update(Start + Time.FromSeconds(121));
            Assert.Equal(2, mine.GetComponent<TypeLevelComponent>().BalanceData.Level);
            Assert.Null(mine.GetComponent<UpgradeBuildingComponent>());
        }

        [Fact]
        public void AnUpgradeWithoutTheMoneyIsRefusedAndLeavesNothingBehind()
        {
            var mine = Building("gold_mine");
            Assert.True(Profile.Spend("test", new ItemStorage(CurrencyItem.Gold, Profile.Items.GetItemCount(CurrencyItem.Gold) - 50)));

            Assert.Throws<NotEnoughResources>(() => new StartUpgradeRequest { Id = mine.NetId }.Execute(_player));
            Assert.Equal(50, Profile.Items.GetItemCount(CurrencyItem.Gold));
            Assert.Null(mine.GetComponent<UpgradeBuildingComponent>());
        }

        [Fact]
        public void SpendTakesAllOrNothingAndAddKeepsToTheStorages()
        {
            int gold = Profile.Items.GetItemCount(CurrencyItem.Gold);
            int premium = Profile.Items.GetItemCount(CurrencyItem.Premium);
            var price = new ItemStorage(CurrencyItem.Gold, 10).Add(CurrencyItem.Premium, premium + 1);

            Assert.False(Profile.Spend("test", price));
            Assert.Equal(gold, Profile.Items.GetItemCount(CurrencyItem.Gold));
            Assert.Equal(premium, Profile.Items.GetItemCount(CurrencyItem.Premium));

            int capacity = Profile.Capacity.GetItemCount(CurrencyItem.Gold);
            Assert.False(Profile.CanAdd(new ItemStorage(CurrencyItem.Gold, capacity)));
            Profile.Add("test", new ItemStorage(CurrencyItem.Gold, capacity).Add(CurrencyItem.Premium, 1000).Add(CurrencyItem.Rating, 7));
            Assert.Equal(capacity, Profile.Items.GetItemCount(CurrencyItem.Gold));
            Assert.Equal(premium + 1000, Profile.Items.GetItemCount(CurrencyItem.Premium));
            Assert.Equal(0, Profile.Items.GetItemCount(CurrencyItem.Rating));
            Assert.Equal(7, _player.ServerItems.GetItemCount(CurrencyItem.Rating));
        }
    }
}

/*
 * Checks PrivateProfile's Spend, CanAdd and Add on a new server Player built from freshly loaded
 * data. A price one premium over the balance must be refused whole. An add over capacity must be
 * clipped to the storages, and rating must go to the Player's ServerItems instead of the profile.
 */
using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;
using Heroes.GameServer;
using Xunit;

namespace Heroes.Tests
{
    /// <summary>
    /// A new player's profile, made by the server stand-in from the shipped data: what spending
    /// and adding items does to it.
    /// </summary>
    public class ProfileTests
    {
        /// <summary>
        /// A fixed creation time, so each test's profile starts from the same clock.
        /// </summary>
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

        [Fact]
        public void SpendTakesAllOrNothingAndAddKeepsToTheStorages()
        {
            int gold = Profile.Items.GetItemCount(CurrencyItem.Gold);
            int premium = Profile.Items.GetItemCount(CurrencyItem.Premium);
            // 10 gold plus one premium more than is held: the premium part cannot be paid, so
            // nothing is taken, not even the gold.
            var price = new ItemStorage(CurrencyItem.Gold, 10).Add(CurrencyItem.Premium, premium + 1);

            Assert.False(Profile.Spend("test", price));
            Assert.Equal(gold, Profile.Items.GetItemCount(CurrencyItem.Gold));
            Assert.Equal(premium, Profile.Items.GetItemCount(CurrencyItem.Premium));

            int capacity = Profile.Capacity.GetItemCount(CurrencyItem.Gold);
            // A full capacity of gold on top of the starting gold exceeds the storage, so CanAdd
            // refuses.
            Assert.False(Profile.CanAdd(new ItemStorage(CurrencyItem.Gold, capacity)));
            Profile.Add("test", new ItemStorage(CurrencyItem.Gold, capacity).Add(CurrencyItem.Premium, 1000).Add(CurrencyItem.Rating, 7));
            // Gold is clipped to capacity, while all 1000 premium is added.
            Assert.Equal(capacity, Profile.Items.GetItemCount(CurrencyItem.Gold));
            Assert.Equal(premium + 1000, Profile.Items.GetItemCount(CurrencyItem.Premium));
            Assert.Equal(0, Profile.Items.GetItemCount(CurrencyItem.Rating));
            // Rating does not enter the profile's items; it lands in the Player's ServerItems.
            Assert.Equal(7, _player.ServerItems.GetItemCount(CurrencyItem.Rating));
        }
    }
}

/*
 * End-to-end tests of profile operations through the client's NetworkConnection against the
 * in-process server. Each test gets a fresh Game, with balance reloaded, and the player "me"
 * already signed in. A test builds a shared operation and runs it through Execute, which applies
 * it to the client's profile right away and then pumps frames until a predicate holds on the
 * server's copy. Wait moves the client's game clock forward. Sync sends a request and waits for
 * its answer, so the server has handled everything sent before. Afterwards the client's
 * PrivateProfile and the server's Player.Profile are compared.
 */
using System;
using System.Linq;
using Heroes.Client.NetworkClient;
using Heroes.Common;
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
        /// <summary>
        /// Signed in once in the constructor; SignIn pumps until the connection is ready or throws,
        /// so every test starts connected.
        /// </summary>
        private readonly Game.Client _me;

        public ProfileJobTests()
        {
            _me = _game.SignIn("me");
        }

        /// <summary>
        /// Disposes the in-process server after each test; _me is not pumped after this.
        /// </summary>
        public void Dispose()
        {
            _game.Dispose();
        }

        /// <summary>
        /// The client's copy: a shared operation changes it when it runs locally, before the server
        /// has seen the request.
        /// </summary>
        private PrivateProfile Mine
        {
            get { return _me.Connection.PrivateProfile; }
        }

        /// <summary>
        /// The last building of the type on the map; of the storages, the one not built yet.
        /// </summary>
        private static NetworkObject Building(PrivateProfile profile, string type)
        {
            // Enumerable.Last throws when no object on the castle map has that balance type, so a
            // missing building fails the test at this call.
            return profile.MapManager.CastleMap.NetManager.NetObjects.Last(o => o.GetComponent<TypeLevelComponent>().BalanceData.Type == type);
        }

        private static int Level(PrivateProfile profile, string type)
        {
            // The level comes from the balance data the component points at, so a finished upgrade
            // shows as new balance data rather than a counter.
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
            // Equal ids show that OnServer, which looks the player up by the client's public id,
            // found the same player.
            Assert.Equal(_me.OnServer.Public.Id, _me.Connection.PublicProfile.Id);
            Assert.Equal(Gold(_me.OnServer.Profile), Gold(Mine));
            Assert.NotNull(Mine.MapManager.HomeTown);
            Assert.Equal(_me.OnServer.Profile.Capacity.GetItemCount(CurrencyItem.Gold), Mine.Capacity.GetItemCount(CurrencyItem.Gold));
        }

        [Fact]
        public void BuildAndUpgradeABuilding()
        {
            // the create building window's row: the unbuilt level's price, checked as its click checks it
            var price = Building(Mine, "gold_storage").GetComponent<TypeLevelComponent>().BalanceData.UpgradePrice;
            // The price is checked on the client before sending, so the request below is not
            // refused for lack of gold.
            Assert.True(Mine.Items.IsEnough(price));
            Assert.Equal(100, price.GetItemCount(CurrencyItem.Gold));
            int gold = Gold(Mine);
            // The predicate waits until the server's copy of the storage carries an
            // UpgradeBuildingComponent, meaning the server has started the same contract.
            _me.Execute(new StartUpgradeRequest { Id = Building(Mine, "gold_storage").NetId },
                server => Building(server.Profile, "gold_storage").GetComponent<UpgradeBuildingComponent>() != null);
            // The 100 gold has left both copies: the client's when the operation ran locally, the
            // server's when it handled the request.
            Assert.Equal(gold - 100, Gold(Mine));
            Assert.Equal(gold - 100, Gold(_me.OnServer.Profile));

            // The 61 seconds are added to the client's clock at once; the test expects the upgrade
            // to be over by then on both sides.
            _me.Wait(61);
            // Sync makes the server handle what the client's clock advance produced before the
            // server's level is read.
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
            // ComputePrices fills the upgrade price, the extra-slot price and the running
            // contracts the same way the client's UI does.
            request.ComputePrices(_me.Connection, out price, out extraSlot, out active);
            // The instant price is derived from the upgrade price and a duration of 600 seconds;
            // the server must accept this value, or the predicate below never holds.
            request.InstantPrice = ContractBase.ComputeInstantPrice(price, Time.FromSeconds(600));
            int premium = Premium(Mine);

            // An instant upgrade needs no waiting: the server's town hall reaches level 2 as the
            // request is handled.
            _me.Execute(request, server => Level(server.Profile, "town_hall") == 2);
            Assert.Equal(2, Level(Mine, "town_hall"));
            // The premium taken on the server equals exactly the premium part of InstantPrice.
            Assert.Equal(premium - request.InstantPrice.GetItemCount(CurrencyItem.Premium), Premium(_me.OnServer.Profile));
        }

        [Fact]
        public void ASecondUpgradeNeedsTheExtraSlot()
        {
            // A predicate that is always true makes Pump return after one frame, so only the
            // client's state is relied on. This first upgrade occupies the free slot.
            _me.Execute(new StartUpgradeRequest { Id = Building(Mine, "gold_storage").NetId }, server => true);
            var second = new StartUpgradeRequest { Id = Building(Mine, "gold_mine").NetId };
            // Without ExtraSlotPrice set, the client refuses a second running upgrade before
            // anything else happens to the profile.
            Assert.Throws<NeedExtraSlotException>(() => _me.Connection.Protocol.ExecuteSharedOperation(second));

            ItemStorage price;
            ItemStorage extraSlot;
            System.Collections.Generic.List<ContractBase> active;
            second.ComputePrices(_me.Connection, out price, out extraSlot, out active);
            // Paying the computed extra-slot price lets the second upgrade start; it lands in slot
            // 1.
            second.ExtraSlotPrice = extraSlot;
            _me.Execute(second, server => Building(server.Profile, "gold_mine").GetComponent<UpgradeBuildingComponent>() != null);
            Assert.Equal(1, Building(Mine, "gold_mine").GetComponent<UpgradeBuildingComponent>().SlotId);
        }

        [Fact]
        public void AnExtraSlotIsRefusedWhenThePremiumPaysForTheSlotAndThePriceOnlyApart()
        {
            // the gold mine's next level asks for all the premium the player has, on top of its gold
            Balance.MapObjectsCommonBalance.GetData("gold_mine", 2).UpgradePrice.Add(CurrencyItem.Premium, Premium(Mine));
            // The premium added to the gold mine's price changes the static balance. The next
            // test's Game reloads the balance, so the change does not leak into other tests.
            _me.Execute(new StartUpgradeRequest { Id = Building(Mine, "gold_storage").NetId }, server => true);
            var second = new StartUpgradeRequest { Id = Building(Mine, "gold_mine").NetId };
            ItemStorage price;
            ItemStorage extraSlot;
            System.Collections.Generic.List<ContractBase> active;
            second.ComputePrices(_me.Connection, out price, out extraSlot, out active);
            second.ExtraSlotPrice = extraSlot;
            int premium = Premium(Mine);

            // Assert.Throws matches the exact type, so the refusal must be a plain Exception, not
            // NeedExtraSlotException or NotEnoughResources.
            Assert.Throws<Exception>(() => _me.Connection.Protocol.ExecuteSharedOperation(second));
            // Neither check passes alone, since slot and price together need more premium than the
            // player has. The client's profile stays untouched: no contract is started and no
            // premium is spent.
            Assert.Null(Building(Mine, "gold_mine").GetComponent<UpgradeBuildingComponent>());
            Assert.Equal(premium, Premium(Mine));
        }

        [Fact]
        public void FinishATimerNowAndCancelAnother()
        {
            // The first upgrade starts the storage's contract; the true predicate does not wait
            // for the server.
            _me.Execute(new StartUpgradeRequest { Id = Building(Mine, "gold_storage").NetId }, server => true);
            int premium = Premium(Mine);
            // ComponentType selects which contract on the building to finish; the server's storage
            // reaching level 1 shows it was finished there.
            _me.Execute(new ForceFinishContractRequest { Id = Building(Mine, "gold_storage").NetId, ComponentType = typeof(UpgradeBuildingComponent) },
                server => Level(server.Profile, "gold_storage") == 1);
            Assert.Equal(1, Level(Mine, "gold_storage"));
            // Finishing early costs premium; only that some was spent is checked, not the amount.
            Assert.True(Premium(Mine) < premium);

            int gold = Gold(Mine);
            // Starting the mine's upgrade takes 100 gold: with g gold before, the server shows g -
            // 100.
            _me.Execute(new StartUpgradeRequest { Id = Building(Mine, "gold_mine").NetId }, server => Gold(server.Profile) == gold - 100);
            // Cancelling returns half the price: g - 100 + 50 = g - 50 on both copies, and the
            // contract component is removed.
            _me.Execute(new CancelContractRequest { Id = Building(Mine, "gold_mine").NetId, ComponentType = typeof(UpgradeBuildingComponent) },
                server => Gold(server.Profile) == gold - 50);
            Assert.Null(Building(Mine, "gold_mine").GetComponent<UpgradeBuildingComponent>());
            Assert.Equal(gold - 50, Gold(Mine));
            Assert.Equal(gold - 50, Gold(_me.OnServer.Profile));
        }

        [Fact]
        public void BoostAndCollectProduction()
        {
            var mine = Building(Mine, "gold_mine");
            int premium = Premium(Mine);
            // The boost costs premium; the predicate waits for the server to take it.
            _me.Execute(new ActivateBoostRequest { Id = mine.NetId }, server => Premium(server.Profile) < premium);
            // The boost's end lies after the client's current think time, so it is running.
            Assert.True(mine.GetComponent<BoostComponent>().BoostEndTime > Mine.CurrentThinkTime);

            var production = mine.GetComponent<ResourceProductionComponent>();
            int gold = Gold(Mine);
            // The first collection empties what was produced since sign-in, so the amounts below
            // count from zero.
            _me.Execute(new CollectResourcesRequest { Id = mine.NetId, Amount = production.Amount.Clone() }, server => Gold(server.Profile) > gold);
            // 1800 seconds under the boost give 100 gold, which means a boosted rate of 200 an
            // hour.
            _me.Wait(1800);
            Assert.Equal(100, production.Amount.GetItemCount(CurrencyItem.Gold));
            gold = Gold(Mine);
            _me.Execute(new CollectResourcesRequest { Id = mine.NetId, Amount = production.Amount.Clone() }, server => Gold(server.Profile) > gold);

            // half an hour more at the boosted 200 an hour, then half an hour at the plain 100
            _me.Wait(3600);
            // 1800 s boosted gives 100, then 1800 s plain gives 50, for 150 in total. This holds
            // if the boost lasted one hour from activation.
            var produced = production.Amount.Clone();
            Assert.Equal(150, produced.GetItemCount(CurrencyItem.Gold));
            gold = Gold(Mine);
            _me.Execute(new CollectResourcesRequest { Id = mine.NetId, Amount = produced }, server => Gold(server.Profile) > gold);
            // The client's gold rises by exactly the amount collected, and the server agrees.
            Assert.Equal(gold + 150, Gold(Mine));
            Assert.Equal(Gold(Mine), Gold(_me.OnServer.Profile));
        }

        [Fact]
        public void AnUpgradeWithoutTheMoneyIsRefusedOnBothSides()
        {
            // Spend drains only the client's copy; the server keeps its gold.
            Assert.True(Mine.Spend("test", new ItemStorage(CurrencyItem.Gold, Gold(Mine))));
            // With no gold left on the client, the shared operation throws NotEnoughResources on
            // the client side.
            Assert.Throws<NotEnoughResources>(() => _me.Connection.Protocol.ExecuteSharedOperation(new StartUpgradeRequest { Id = Building(Mine, "gold_mine").NetId }));
            // Sync ensures anything the server received has been handled before its state is read.
            _me.Sync();
            // The server starts no contract and still holds its 500 gold.
            Assert.Null(Building(_me.OnServer.Profile, "gold_mine").GetComponent<UpgradeBuildingComponent>());
            Assert.Equal(500, Gold(_me.OnServer.Profile));
        }

        [Fact]
        public void HireArmyInstantlyForPremium()
        {
            var camp = Mine.GetArmyComponent<RaidArmyComponent>();
            // The camp's current army layout is the base; cell 6 gets one more swordsman.
            var newArmy = (ArmySquad)camp.ArmyContainer.Clone();
            newArmy.SetCellData(6, new BuildQueueElem { Item = new Unit("swordsman_1"), Count = 1 });
            // Instant finishes the hire at once. The server's count of 3 means the camp started
            // with 2, as LeaveAndRestoreABattleSequence also expects.
            _me.Execute(new HireArmyRequest { ArmyComponent = camp.NetObject.NetId, NewArmy = newArmy, Instant = true },
                server => server.Profile.GetArmy<RaidArmyComponent>().GetUnitsCount() == 3);
            Assert.Equal(3, Mine.GetArmy<RaidArmyComponent>().GetUnitsCount());
        }

        [Fact]
        public void AHireThatShrinksACellKeepsOnlyTheNewCountAndRefundsTheRest()
        {
            // the hire's own split of old and new layout (the camps hold one unit a cell; a reserve many)
            var before = new ArmySquad();
            before.SetCellData(5, new BuildQueueElem { Item = new Unit("swordsman_1"), Count = 10 });
            var after = new ArmySquad();
            after.SetCellData(5, new BuildQueueElem { Item = new Unit("swordsman_1"), Count = 6 });
            ArmySquad kept;
            ArmySquad toHire;
            ItemStorage refund;
            // ComputeArmyToHire compares the old and new layouts cell by cell, without any server
            // involved.
            HireArmyRequest.ComputeArmyToHire(before, after, out kept, out toHire, out refund);

            Assert.Equal(6, kept.GetCellData(5).Count);
            Assert.True(toHire.IsEmpty());
            // The 20 gold is half of the 40 that the 4 dismissed units cost, which puts a unit at
            // 10 gold in this data.
            Assert.Equal(20, refund.GetItemCount(CurrencyItem.Gold));   // half the price of the 4 dismissed
        }

        [Fact]
        public void ResearchAUnit()
        {
            // The server having exactly one UpgradeUnitComponent shows that the research started
            // there.
            _me.Execute(new StartUnitUpgradeRequest { Id = Building(Mine, "barracks").NetId, UnitType = "swordsman" },
                server => server.Profile.MapManager.NetManagerIndex.FindComponents<UpgradeUnitComponent>().Count == 1);
            // After 301 seconds of game time, the research is expected to be over.
            _me.Wait(301);
            _me.Sync();
            Assert.Equal(2, Mine.GetUnitUpgradeLevel("swordsman"));
            Assert.Equal(2, _me.OnServer.Profile.GetUnitUpgradeLevel("swordsman"));
        }

        [Fact]
        public void LevelAndResetHeroSkills()
        {
            // Cheats.Enabled is static; the finally block turns it off again, even when Execute
            // throws.
            Cheats.Enabled = true;
            try
            {
                // The cheat adds one hero level and one premium; the test waits until the server's
                // hero is at level 2.
                _me.Execute(new CheatRequest { HeroLevelToAdd = 1, ResourcesToCheat = new ItemStorage(CurrencyItem.Premium, 1) },
                    server => server.Profile.Hero.Level == 2);
            }
            finally
            {
                Cheats.Enabled = false;
            }
            var armySize = Balance.SkillBalance.GetData("hero_army_size");
            int level = Mine.Hero.GetSkillLevel(armySize);

            // MyDict maps a skill id to a change in level: +1 raises army size by one point.
            _me.Execute(new SkillLevelUpRequest { Ids = new SkillLevelUpRequest.MyDict { { armySize.GetId(), 1 } } },
                server => server.Profile.Hero.GetSkillLevel(armySize) == level + 1);
            Assert.Equal(level + 1, Mine.Hero.GetSkillLevel(armySize));

            int premium = Premium(Mine);
            // A change of -1 takes the point back.
            _me.Execute(new SkillLevelUpRequest { Ids = new SkillLevelUpRequest.MyDict { { armySize.GetId(), -1 } } },
                server => server.Profile.Hero.GetSkillLevel(armySize) == level);
            // Taking the point back costs 5 premium, on both copies.
            Assert.Equal(premium - 5, Premium(Mine));
            Assert.Equal(premium - 5, Premium(_me.OnServer.Profile));
        }

        [Fact]
        public void BuyFromTheShopAndExchangePremium()
        {
            int gold = Gold(Mine);
            int premium = Premium(Mine);
            // One premium is sold for 200 gold; the server's premium dropping by one confirms it
            // handled the request.
            _me.Execute(new ExchangePremiumRequest { PremiumToSell = 1, ResourceTypeToBuy = CurrencyItem.Gold, ResourceCountToBuy = 200 },
                server => Premium(server.Profile) == premium - 1);
            Assert.Equal(gold + 200, Gold(_me.OnServer.Profile));

            // The pack's 500 gold fill the storages up to their capacity.
            _me.Execute(new BuyShopItemRequest { BalanceId = 401 }, server => Premium(server.Profile) == premium - 11);
            // Premium is now down by 11 in all: 1 for the exchange and 10 for shop item 401. Gold
            // is capped at the storage capacity rather than rising by the full amount.
            Assert.Equal(Mine.Capacity.GetItemCount(CurrencyItem.Gold), Gold(Mine));
            Assert.Equal(Gold(Mine), Gold(_me.OnServer.Profile));
        }

        [Fact]
        public void TheServerQuestOpensTheSaleWhichIsViewedAndBought()
        {
            // The server quest ran on the server's copy when the player entered: the profile
            // brought the sale, open for its two days.
            var sale = Mine.ShopItems[402];
            // Equal start times show that the client took the sale from the server's profile
            // rather than computing its own.
            Assert.Equal(_me.OnServer.Profile.ShopItems[402].SaleStartTime, sale.SaleStartTime);
            // The sale window is 2 × 86400 = 172800 seconds.
            Assert.Equal(Time.FromSeconds(2 * 86400), sale.SaleEndTime - sale.SaleStartTime);

            // Shown once its show time has passed (GameModeSwitcher); closing the window says so.
            _me.Wait(1);
            // One second of game time is enough to pass the sale's first show time.
            Assert.True(sale.NextShowTime < Mine.CurrentThinkTime);
            // The predicate waits until the server has moved the next show time past the sale's
            // start.
            _me.Execute(new SaleWasViewedRequest { SaleId = 402 }, server => server.Profile.ShopItems[402].NextShowTime > sale.SaleStartTime);
            // The next showing comes one day after the sale started, and both copies agree.
            Assert.Equal(sale.SaleStartTime + Time.FromSeconds(86400), sale.NextShowTime);
            Assert.Equal(sale.NextShowTime, _me.OnServer.Profile.ShopItems[402].NextShowTime);

            int premium = Premium(Mine);
            // CommitedPurchases reaching 1 on the server confirms the purchase.
            _me.Execute(new BuyShopItemRequest { BalanceId = 402 }, server => server.Profile.ShopItems[402].CommitedPurchases == 1);
            // The sale costs 20 premium.
            Assert.Equal(premium - 20, Premium(_me.OnServer.Profile));
        }

        [Fact]
        public void AnAdFinishesAHireAndTheAdsComeBackTheNextDay()
        {
            // The daily ad allowance comes from balance, and a fresh player has all of it.
            int perDay = Balance.CommonBalance.Economics.MaxAdsPerDay;
            Assert.Equal(perDay, Mine.Counters.AdsAvailable);

            // SquadWindow's ad button: a hire running is finished by an ad.
            var camp = Mine.GetArmyComponent<RaidArmyComponent>();
            var newArmy = (ArmySquad)camp.ArmyContainer.Clone();
            newArmy.SetCellData(6, new BuildQueueElem { Item = new Unit("swordsman_1"), Count = 1 });
            // Without Instant, the hire runs as a HireArmyComponent contract on the camp.
            _me.Execute(new HireArmyRequest { ArmyComponent = camp.NetObject.NetId, NewArmy = newArmy }, server => true);
            // WithAds finishes that contract with an ad; the server's camp reaching 3 units
            // confirms it.
            _me.Execute(new ForceFinishContractRequest { Id = camp.NetObject.NetId, ComponentType = typeof(HireArmyComponent), WithAds = true },
                server => server.Profile.GetArmy<RaidArmyComponent>().GetUnitsCount() == 3);
            // The ad used one unit of the allowance on both copies.
            Assert.Equal(perDay - 1, Mine.Counters.AdsAvailable);
            Assert.Equal(perDay - 1, _me.OnServer.Profile.Counters.AdsAvailable);

            // The same day the next sign-in brings what is left; a day later, the day's ads.
            var again = _game.SignIn("me");
            // A second sign-in with the same login receives the server's counter, not the full
            // allowance.
            Assert.Equal(perDay - 1, again.Connection.PrivateProfile.Counters.AdsAvailable);
            // A day of game time on this client, followed by Sync, lets the server reset the
            // counter; a new sign-in then sees the full allowance.
            again.Wait(86400);
            again.Sync();
            Assert.Equal(perDay, _game.SignIn("me").Connection.PrivateProfile.Counters.AdsAvailable);
        }

        [Fact]
        public void TakeAQuestReward()
        {
            // Quest 501 is taken from balance; the test expects the gold mine's upgrade to finish
            // it.
            var quest = Balance.QuestBalance.GetData(501);
            var mine = Building(Mine, "gold_mine");
            _me.Execute(new StartUpgradeRequest { Id = mine.NetId }, server => true);
            // After 121 seconds the upgrade is over. Pump's result is not checked, so a timeout
            // only shows up in the assertions below.
            _me.Wait(121);
            _me.Pump(() => quest.GetState(_me.Connection.QuestExecutionContext) == Heroes.Common.Balance.Quests.QuestState.Finished);

            int gold = Gold(Mine);
            // Closing through the client's quest context pays the 200 gold reward to the client's
            // copy at once.
            quest.Close(_me.Connection.QuestExecutionContext);
            Assert.Equal(gold + 200, Gold(Mine));
            // Sync ensures the server has handled the close before its own quest context is read.
            _me.Sync();
            Assert.Equal(Heroes.Common.Balance.Quests.QuestState.Closed, quest.GetState(_me.OnServer.GetQuestExecutionContext()));
            Assert.Equal(Gold(Mine), Gold(_me.OnServer.Profile));
        }

        [Fact]
        public void TheTutorialQuestsOpenAndOneClosesAsItsHintIsShown()
        {
            var context = _me.Connection.QuestExecutionContext;
            var daily = Balance.QuestBalance.GetData("tutorial_daily_quests");
            var tutor = Balance.QuestBalance.GetData("tutorial_tutor_button");
            // Both tutorial quests reach Finished by themselves after sign-in; Pump returns false
            // after twenty seconds if they do not.
            Assert.True(_me.Pump(() => daily.GetState(context) == Heroes.Common.Balance.Quests.QuestState.Finished
                && tutor.GetState(context) == Heroes.Common.Balance.Quests.QuestState.Finished));
            // GamePanel's Tutorial button opens QuestsWindow on QuestTag.Tutorial, whose list
            // (UpdateQuestList) and daily panel are the ordinary quests'.
            var listed = Balance.QuestBalance.Data.Where(q => q.Tag == Heroes.Common.Balance.Quests.QuestTag.Tutorial).Select(q => q.GetEdid()).ToList();
            Assert.Contains("tutorial_tutor_button", listed);
            Assert.Contains("upgrade_gold_mine", listed);

            // TutorialManager.SetQuestTutorialShowed
            tutor.Close(context);
            // Closing runs on the client; Sync lets the server's quest context record it before
            // the check.
            _me.Sync();
            Assert.Equal(Heroes.Common.Balance.Quests.QuestState.Closed, tutor.GetState(_me.OnServer.GetQuestExecutionContext()));
        }

        [Fact]
        public void SetTheArenaBet()
        {
            // The predicate waits for the server's bet tier; the client's copy is then checked
            // too.
            _me.Execute(new SetOnlineBattlesBetRequest { BetTier = 1 }, server => server.Profile.OnlineBattlesBetTier == 1);
            Assert.Equal(1, Mine.OnlineBattlesBetTier);
        }

        [Fact]
        public void LeaveAndRestoreABattleSequence()
        {
            var beacon = Building(Mine, "beacon_of_darkness");
            // Starting a battle at the beacon takes the raid army out, leaving it empty on both
            // sides.
            _me.Execute(new StartBattleRequest { Id = beacon.NetId }, server => server.Profile.GetArmy<RaidArmyComponent>().IsEmpty());
            Assert.True(Mine.GetArmy<RaidArmyComponent>().IsEmpty());

            int premium = Premium(Mine);
            // Restoring the army costs 5 premium.
            _me.Execute(new RestoreArmyRequest { Id = beacon.NetId }, server => Premium(server.Profile) == premium - 5);
            // Leaving the battle brings the army back with 2 units.
            _me.Execute(new ExitFromBattleRequest { Id = beacon.NetId }, server => !server.Profile.GetArmy<RaidArmyComponent>().IsEmpty());
            Assert.Equal(2, Mine.GetArmy<RaidArmyComponent>().GetUnitsCount());
        }

        [Fact]
        public void ValidateAndChangeTheName()
        {
            bool answered = false;
            // The handler calls Extract on the response; the test expects the connection's error
            // callback to have stored TextLengthNotValidException as LastError.
            _me.Connection.Protocol.SendBsonOperation(new ValidateTextRequest { Type = TextRestrictions.PlayerName, Text = "" }, response =>
            {
                answered = true;
                response.Extract();
            });
            _me.Pump(() => answered);
            Assert.IsType<TextLengthNotValidException>(_me.LastError);

            bool changed = false;
            // ChangeMyName reports success through its callback, which Pump waits for.
            _me.Connection.ChangeMyName("Sir Hero", () => changed = true);
            _me.Pump(() => changed);
            Assert.Equal("Sir Hero", _me.Connection.PublicProfile.PlayerName);
            Assert.Equal("Sir Hero", _me.OnServer.Public.PlayerName);
        }

        [Fact]
        public void UpdatePushSettings()
        {
            // The client's setting is changed first and then the whole settings map is sent; the
            // request has no answer handler, so Sync waits for the server instead.
            Mine.PushNotificationSettings[851] = true;
            _me.Connection.Protocol.SendBsonOperation(new UpdatePushTokenRequest { PushSettings = Mine.PushNotificationSettings });
            _me.Sync();
            Assert.True(_me.OnServer.Profile.PushNotificationSettings[851]);
        }
    }
}

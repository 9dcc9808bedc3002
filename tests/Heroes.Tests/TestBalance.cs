using System.IO;
using System.Runtime.Serialization;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using Heroes.Common.NetworkFramework;

// The balance is one static for the process: tests that load different ones must not run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Heroes.Tests
{
    // The balance the quest, clan and chat tests run on, loaded through ServerBalanceStorage from
    // small JSON files; the rest of the balance takes its defaults.
    public static class TestBalance
    {
        private static readonly object _lock = new object();

        private const string Quests = @"{ 'data': [
            { 'edid': 'win_raids', 'id': 9001, 'tag': 'Default', 'logic': {
                'finishCondition': { '$type': 'Heroes.Common.Game.QuestConditions.SuccessfulRaidCount, Heroes.Common', 'count': 2 } } },
            { 'edid': 'upgrade_town_hall', 'id': 9002, 'tag': 'Default', 'logic': {
                'finishCondition': { '$type': 'Heroes.Common.Game.QuestConditions.MapObjectUpgraded, Heroes.Common', 'mapObjectType': 'town_hall', 'count': 2 } } },
            { 'edid': 'daily_raid', 'id': 9003, 'tag': 'Daily', 'logic': {
                'finishCondition': { '$type': 'Heroes.Common.Game.QuestConditions.SuccessfulRaidCount, Heroes.Common', 'count': 1 } } } ] }";

        private const string MapObjects = @"{ 'data': [
            { 'edid': 'town_hall_1', 'id': 101, 'exp': 10 },
            { 'edid': 'town_hall_2', 'id': 102, 'exp': 20 } ] }";

        // The AI needs one unit of each AiKnownUnitTypes.
        private const string Units = @"{ 'data': [
            { 'edid': 'slow_1', 'id': 201 }, { 'edid': 'speed_1', 'id': 202 }, { 'edid': 'blind_1', 'id': 203 },
            { 'edid': 'bless_1', 'id': 204 }, { 'edid': 'rage_1', 'id': 205 }, { 'edid': 'sight_1', 'id': 206 },
            { 'edid': 'obstacle_1', 'id': 207 }, { 'edid': 'magicshield_1', 'id': 208 }, { 'edid': 'antimagic_1', 'id': 209 } ] }";

        private const string HeroLevels = @"{ 'data': [ { 'edid': 'default', 'id': 1, 'data': [ { 'level': 1, 'exp': 0 }, { 'level': 2, 'exp': 100 } ] } ] }";
        private const string Common = @"{ 'raidComplexity': { 'levels': [ [ 1.0 ] ], 'battlesCount': 1 } }";
        private const string GameEvents = @"{ 'minTownhallLevel': 1 }";

        public static void Load()
        {
            lock (_lock)
            {
                BsonHelper.RegisterTypes(true);
                string dir = Path.Combine(Path.GetTempPath(), "heroes-tests-" + System.Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(dir, "balance", "PveMaps"));   // no pve maps
                File.WriteAllText(Path.Combine(dir, "balance", "Quests.json"), Quests.Replace('\'', '"'));
                File.WriteAllText(Path.Combine(dir, "balance", "MapObjectsCommonBalance.json"), MapObjects.Replace('\'', '"'));
                File.WriteAllText(Path.Combine(dir, "balance", "UnitsBalance.json"), Units.Replace('\'', '"'));
                File.WriteAllText(Path.Combine(dir, "balance", "GameEventsBalance.json"), GameEvents.Replace('\'', '"'));
                File.WriteAllText(Path.Combine(dir, "balance", "HeroLevels.json"), HeroLevels.Replace('\'', '"'));
                File.WriteAllText(Path.Combine(dir, "balance", "CommonBalance.json"), Common.Replace('\'', '"'));
                Balance.Initialize(new ServerBalanceStorage(dir), true);
            }
        }

        // A new profile whose castle holds a level 1 town hall, as a server would make it: a new
        // PrivateProfile, its maps, then Initialize (which finds the home town on the map).
        public static PrivateProfile NewProfile(long id)
        {
            var profile = new PrivateProfile();
            profile.MapManager.OnDeserialized(default(StreamingContext));
            var townHall = profile.MapManager.CastleMap.NetManager.CreateObject();
            townHall.AddComponent<TypeLevelComponent>().BalanceData = Balance.MapObjectsCommonBalance.GetData("town_hall", 1);
            profile.Initialize(null, id, Time.FromSeconds(1000), MapMode.MyMap);
            return profile;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Heroes.Common;
using Heroes.Common.Balance;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
    // The client's BalanceStorage: GameManager's DownloadManager reads the content manifest and the
    // "balance" bundle over file://, as the stand-in's UnityWebRequest serves them, and the balance
    // loads from that bundle.
    public class BalanceStorageTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "heroes-client-" + Guid.NewGuid().ToString("N"));
        private readonly RuntimePlatform _platform = Application.platform;

        private const string Manifest = @"{ 'minClientVersion': '1.0',
            'assetBundles': [ { 'Key': 'balance', 'Value': { 'Hash': '0123456789abcdef0123456789abcdef' } } ] }";
        // The AI needs one unit of each AiKnownUnitTypes.
        private const string Units = @"{ 'data': [ { 'edid': 'archer_1', 'id': 201, 'hp': 30 }, { 'edid': 'archer_2', 'id': 202, 'hp': 45 },
            { 'edid': 'slow_1', 'id': 211 }, { 'edid': 'speed_1', 'id': 212 }, { 'edid': 'blind_1', 'id': 213 },
            { 'edid': 'bless_1', 'id': 214 }, { 'edid': 'rage_1', 'id': 215 }, { 'edid': 'sight_1', 'id': 216 },
            { 'edid': 'obstacle_1', 'id': 217 }, { 'edid': 'magicshield_1', 'id': 218 }, { 'edid': 'antimagic_1', 'id': 219 } ] }";
        private const string MapObjects = @"{ 'data': [ { 'edid': 'town_hall_1', 'id': 101, 'exp': 10 } ] }";

        public BalanceStorageTests()
        {
            FrameLoop.Reset();
            Write("res/_local/_loginData.json", "{ 'ServerType': 'test' }");
            Write("content/Standalone/Standalone.json", Manifest);
            Write("content/Standalone/balance/UnitsBalance.json", Units);
            Write("content/Standalone/balance/MapObjectsCommonBalance.json", MapObjects);
            Resources.RootFolder = Path.Combine(_dir, "res");
            // neither the Windows player (which reads the screen size from the command line) nor
            // Android
            Application.platform = RuntimePlatform.OSXPlayer;
            BsonHelper.RegisterTypes(false);
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            Application.platform = _platform;
            Resources.RootFolder = null;
            Directory.Delete(_dir, true);
        }

        private void Write(string path, string json)
        {
            string file = Path.Combine(_dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json.Replace('\'', '"'));
        }

        // The stand-in reads files on a worker thread, so frames run until the answer comes in time,
        // not in a number of frames.
        private static bool RunUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(20))
                    return false;
                FrameLoop.RunFrames(1);
                Thread.Sleep(1);
            }
            return true;
        }

        [Fact]
        public void TheBalanceLoadsFromTheDownloadedBundle()
        {
            // The start sequence stays off: only the download manager works.
            GameManager.Instance.enabled = false;
            DownloadManager downloads = GameManager.DownloadManager;
            downloads.Init(new List<string> { new Uri(Path.Combine(_dir, "content")).AbsoluteUri }, null, true);

            Assert.True(RunUntil(() => downloads.IsManifestDownloaded));
            Assert.Equal("1.0", downloads.Manifest.MinClientVersion);
            downloads.RequireBundle("balance");
            Assert.True(RunUntil(() => !downloads.IsDownloading()));
            Assert.NotNull(downloads.GetBundle("balance"));

            var storage = new BalanceStorage();
            Assert.Null(storage.Load("Shop", typeof(ShopDataCollection)));
            Balance.Initialize(storage, false);

            Assert.Equal(45, Balance.UnitsBalance.GetData("archer", 2).Hp);
            Assert.Equal(10, Balance.MapObjectsCommonBalance.GetData("town_hall", 1).Exp);
        }
    }
}

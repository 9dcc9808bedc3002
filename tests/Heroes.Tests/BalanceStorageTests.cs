using System;
using System.Diagnostics;
using System.Threading;
using Heroes.Common.Balance;
using UnityEngine;
using Xunit;

namespace Heroes.Tests
{
    // The client's start past the loading screen, step by step as GameManager.ConnectionSequence takes
    // them, over the content the build packs: the DownloadManager reads the manifest and the bundles
    // over file://, the localization and the balance load from them (BalanceStorage), and a profile
    // from the server stand-in initializes on that balance.
    public class BalanceStorageTests : IDisposable
    {
        private readonly RuntimePlatform _platform = Application.platform;
        private readonly Game _game = new Game(ownProcess: true);

        public BalanceStorageTests()
        {
            FrameLoop.Reset();
            Heroes.Host.Host.Start(_game.Address);
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            Application.platform = _platform;
            Resources.RootFolder = null;
            _game.Dispose();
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
        public void TheClientLoadsThePackedContentAndEntersTheGameOnIt()
        {
            // The start sequence stays off: the test takes its steps.
            GameManager.Instance.enabled = false;
            var loginData = JsonAsset.Load<NetworkLoginAssetData>("_local/_loginData");
            var server = JsonAsset.Load<NetworkServerListAssetData>("ServerList").Servers[loginData.ServerType];
            DownloadManager downloads = GameManager.DownloadManager;
            downloads.Init(server.PrimaryContentAddresses, server.SecondaryContentAddresses, loginData.DownloaderEnabled);

            Assert.True(RunUntil(downloads.IsReady));
            Assert.True(Heroes.Common.Tools.Tools.IsClientVersionAcceptable(Application.version, downloads.Manifest.MinClientVersion));
            downloads.RequireBundle("data");
            downloads.RequireBundle("data-scenes");
            downloads.RequireBundle("balance");
            downloads.RequireBundle("localization/" + GameEngine.Localization.GetLang());
            Assert.True(RunUntil(() => !downloads.IsDownloading()));

            GameEngine.Instance().ReloadLocalization();
            var storage = new BalanceStorage();
            Balance.Initialize(storage, false);

            Assert.Equal("Army hired", GameEngine.Localization.GetText("push/army_hired/name"));
            Assert.Equal("The first zone", GameEngine.Localization.GetText("pve_map_0_title"));
            Assert.Equal(2, Balance.GetPveMapBalance(0).Data.Count);
            // the scan of the maps ends at the first number the bundle lacks
            Assert.Null(storage.Load("PveMaps/PveMap_2", typeof(PveMap)));
            Assert.Equal(2, Balance.GetPveMapBalanceCount());

            var me = _game.SignIn("me");
            Assert.NotNull(me.Connection.PrivateProfile.PveMapsStates.GetPveMapState(0));
        }
    }
}

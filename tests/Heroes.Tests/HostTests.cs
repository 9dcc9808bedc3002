using System;
using System.Collections.Generic;
using Heroes.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Heroes.Tests
{
    // The start: the host builds the start scene and runs a few frames; GameEngine.Initialize is done
    // and FirstStartSequence waits for the loading screen, whose scene is not written.
    public class HostTests : IDisposable
    {
        private readonly RuntimePlatform _platform = Application.platform;
        private readonly List<string> _log = new List<string>();

        public HostTests()
        {
            FrameLoop.Reset();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            SceneManager.sceneLoaded -= OnSceneLoaded;
            FrameLoop.Reset();
            Application.platform = _platform;
            Resources.RootFolder = null;
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            lock (_log)
                _log.Add(type + ": " + condition);
        }

        // The loading screen's scene as the engine loads it: a canvas with its two windows.
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != "LoadingScreen")
                return;
            var canvas = new GameObject("Canvas");
            new GameObject("LoadingScreen").transform.SetParent(canvas.transform);
            new GameObject("LoadingScreenTopPanel").transform.SetParent(canvas.transform);
        }

        private static bool RunUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                FrameLoop.RunFrames(1);
            return condition();
        }

        [Fact]
        public void TheLoadingScreenShowsAgainAfterItsSceneLeftTheCache()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            Heroes.Host.Host.Start("ws://127.0.0.1:7000/");
            Assert.True(RunUntil(() => GameManager.Instance.LoadingScreen != null));

            // the scene is not cached (WindowManager.Awake): once its windows are out, its cache
            // entry goes, so the next time it loads again and the window is there
            GameManager.Instance.StopLoadingScreen();
            GameManager.Instance.ShowLoadingScreen();
            Assert.True(RunUntil(() => GameManager.Instance.LoadingScreen != null));
            Assert.DoesNotContain(_log, line => !line.StartsWith("Log: "));
        }

        [Fact]
        public void TheStartInitializesTheEngineAndWaitsForTheLoadingScreen()
        {
            Heroes.Host.Host.Start("ws://127.0.0.1:7000/");

            // Awake has run: the engine is initialized before the first frame
            Assert.Equal("en", GameEngine.Localization.GetLang());
            Assert.Equal("Signing in", GameEngine.Localization.GetText("load_progress_auth"));
            Assert.Contains(BsonHelper.DefaultBsonSerializerSettings.Converters, c => c is ColorSerializer);
            Assert.NotNull(GameEngine.AuthManager);
            Assert.Equal(string.Empty, GameEngine.Instance().PushToken);
            Assert.NotNull(GameManager.WindowManager);
            Assert.NotNull(GameManager.DownloadManager);

            FrameLoop.RunFrames(10);

            // the loading screen's scene loads empty: no window opens and the sequence waits for it,
            // before it moves VkApi to the root or starts the connection
            Assert.Contains("Log: begin scene load: LoadingScreen", _log);
            Assert.Contains("Log: scene processed", _log);
            Assert.DoesNotContain(_log, line => !line.StartsWith("Log: "));
            Assert.Empty(GameManager.TopMostWindowManager.GetSortedWindows());
            Assert.False(GameManager.Instance.IsScreenLocked);
            Assert.Null(GameObject.Find("/VkApi"));
            Assert.Null(GameManager.NetworkConnection);
            Assert.Same(GameEngine.Instance(), UnityEngine.Object.FindObjectOfType(typeof(GameEngine)));
        }

        [Fact]
        public void TheWindowsPlayerStartsWithoutAScreenSizeOnItsCommandLine()
        {
            // Host.Start's scene on the Windows player; the test's command line has no -screen-width
            Resources.RootFolder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
            Application.platform = RuntimePlatform.WindowsPlayer;
            Application.isPlaying = true;
            var engine = new GameObject("GameEngine");
            engine.SetActive(false);
            engine.AddComponent<GameEngine>();
            var manager = new GameObject("GameManager");
            manager.SetActive(false);
            manager.AddComponent<CachedPrefabs>().Prefabs = new List<GameObject>();
            manager.AddComponent<GameManager>();

            FrameLoop.OpenScene(engine, manager);

            Assert.NotNull(GameManager.WindowManager);
            Assert.NotNull(GameManager.DownloadManager);
        }

        [Fact]
        public void TheShopsInAppItemIsOfferedByTheStoreAndStaysUnpaid()
        {
            Heroes.Host.Host.Start("ws://127.0.0.1:7000/");
            Game.LoadData();
            var item = Heroes.Common.Balance.Balance.ShopBalance.GetData("premium_pack");
            Assert.True(item.IsInAppPurchase);

            // GameModeSwitcher registers the billing; the shop item's button buys
            bool? paid = null;
            GameEngine.PurchaseManager.Register();
            GameEngine.PurchaseManager.Purchase(item, ok => paid = ok);

            Assert.False(paid);
            Assert.Contains("Log: Purchasing product asychronously: 'premium_pack'", _log);
            Assert.Contains(_log, line => line.StartsWith("Log: OnPurchaseFailed: FAIL.") && line.EndsWith("PaymentDeclined"));
        }
    }
}

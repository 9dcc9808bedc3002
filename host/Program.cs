// The host: Unity's part for the client's engine scripts. It builds the start scene's objects, points
// Resources and the content at the client's files and runs the stand-in's frames.
//   dotnet run --project host -- <frames | seconds followed by s> [server port]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace Heroes.Host
{
    public static class Host
    {
        /// <summary>
        /// Writes the server's address and the content folder into ServerList, points Resources at the
        /// client's files and opens the start scene: Awake runs; Start and Update come with the frames.
        /// </summary>
        public static void Start(string serverAddress)
        {
            string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
            string serverListFile = Path.Combine(resources, "ServerList.json");
            var serverList = JsonConvert.DeserializeObject<NetworkServerListAssetData>(File.ReadAllText(serverListFile));
            foreach (NetworkServer server in serverList.Servers.Values)
            {
                server.MasterAddresses = new List<string> { serverAddress };
                server.PrimaryContentAddresses = new List<string> { new Uri(Path.Combine(AppContext.BaseDirectory, "Content")).AbsoluteUri };
            }
            File.WriteAllText(serverListFile, JsonConvert.SerializeObject(serverList, Formatting.Indented));
            Resources.RootFolder = resources;
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.isPlaying = true;

            // The start scene. PreserveOnLoad keeps both roots through the scene loads that follow.
            var engine = new GameObject("GameEngine");
            engine.SetActive(false);
            engine.AddComponent<GameEngine>();
            engine.AddComponent<PreserveOnLoad>();

            var manager = new GameObject("GameManager");
            manager.SetActive(false);
            manager.AddComponent<PreserveOnLoad>();
            manager.AddComponent<CachedPrefabs>().Prefabs = new List<GameObject>();
            manager.AddComponent<GameManager>();
            GameObject camera = Child(manager, "GuiCamera", typeof(Camera), typeof(CameraSizeAdapter));
            Child(camera, "UIRoot");
            Child(camera, "FrameCanvas", typeof(RectTransform));
            var size = camera.GetComponent<CameraSizeAdapter>();
            size.Camera = camera.GetComponent<Camera>();
            size.TargetWidth = 1280;
            size.TargetHeight = 720;
            // the canvas template, with the client's own GraphicRaycaster (internal to the client)
            GameObject canvas = Child(manager, "GuiCanvas", typeof(RectTransform), typeof(Canvas), typeof(GameManager).Assembly.GetType("GraphicRaycaster"));
            canvas.GetComponent<Canvas>().worldCamera = size.Camera;

            FrameLoop.OpenScene(engine, manager);
        }

        /// <summary>A child of a scene object not yet open: its components awake when the scene opens.</summary>
        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            foreach (Type component in components)
                child.AddComponent(component);
            return child;
        }

        /// <summary>Runs the frames at the stand-in's frame rate, as a player's frames come.</summary>
        public static void Run(int frames)
        {
            var clock = Stopwatch.StartNew();
            for (int i = 0; i < frames && FrameLoop.RunFrames(1) == 1; i++)
            {
                int ahead = (int)((i + 1) * FrameLoop.FrameStep * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0)
                    Thread.Sleep(ahead);
            }
        }

        public static int Main(string[] args)
        {
            string length = args.Length > 0 ? args[0] : "60";
            int frames = length.EndsWith("s")
                ? (int)Math.Round(float.Parse(length.TrimEnd('s'), CultureInfo.InvariantCulture) / FrameLoop.FrameStep)
                : int.Parse(length, CultureInfo.InvariantCulture);
            string port = args.Length > 1 ? args[1] : "7000";

            Start("ws://127.0.0.1:" + port + "/");
            Run(frames);
            Console.WriteLine("host: " + frames + " frames run");
            return 0;
        }
    }
}

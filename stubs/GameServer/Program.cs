// Game server stand-in: the program. Loads the game data and serves until stdin closes or Ctrl+C.
//   dotnet run --project stubs/GameServer -- [port] [data folder]
using System;
using System.IO;
using System.Threading;
using Heroes.Common;
using Heroes.Common.Balance;

namespace Heroes.GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");

            BsonHelper.RegisterTypes(true);
            Balance.Initialize(new ServerBalanceStorage(data), true);

            using (var server = new GameServer())
            {
                server.Start(port);
                Console.WriteLine("game server stand-in on " + server.Address);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
                stop.Wait();
                server.Shutdown();
            }
            return 0;
        }
    }
}

// Stands in for the game's web server as a program: starts GameServer.Server on 127.0.0.1:<args[0], default 8123> [www folder in args[1]] and waits.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 8123;
            var server = new Server();
            server.Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine("GameServer: listening on " + server.BaseUrl + " serving " + server.WwwRoot);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            server.Stop();
        }
    }
}

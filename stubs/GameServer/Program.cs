// Stands in for the game's server: starts the in-memory server on 127.0.0.1 and prints its address.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        /// <summary>Port from the first argument (0 or none: a free port), then runs until Ctrl+C.</summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (Server server = new Server())
            {
                server.Start(port);
                Console.WriteLine("GameServer listening on " + server.Url);
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}

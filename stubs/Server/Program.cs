// Stands in for the company server: starts StandInServer and waits.
using System;
using System.IO;
using System.Threading;

namespace ServiceTimesheet.Server
{
    public static class Program
    {
        /// <summary>
        /// Usage: Server.exe [PORT] [SEED]; defaults 5080 and seed.json beside the exe.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string seedPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");

            var server = new StandInServer(port, seedPath);
            server.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{port}/");

            // Blocks forever, so it also runs with no standard input.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

// A plain stand-in for the game's UDP server, for running the client scripts locally.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int version = args.Length > 0 ? int.Parse(args[0]) : 1;
            int level = args.Length > 1 ? int.Parse(args[1]) : 1;
            Server server = new Server(version, level);
            Console.WriteLine("Listening on 127.0.0.1:34333 and 34334 (version " + version + ", level " + level + ")");
            Thread.Sleep(Timeout.Infinite);
            GC.KeepAlive(server);
        }
    }
}

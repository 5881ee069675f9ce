// The game's part for a try of the mod: starts the built mod folder in the stand-in server on a data folder,
// then carries out a player's actions read from standard input, one a line.
using System;
using System.Linq;
using System.Reflection;
using Vintagestory.StandIn;

namespace MedievalExpansion.Example
{
    public static class Program
    {
        public static string ModFolder => typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .First(a => a.Key == "ModFolder").Value;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- DATA_FOLDER   (then one action a line; 'help' lists them)");
                return 2;
            }
            var server = new GameServer(ModFolder, args[0]);
            server.Start();
            var session = new Session(server, Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null && session.Run(line)) { }
            server.Shutdown();
            return 0;
        }
    }
}

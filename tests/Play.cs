using System;
using System.IO;
using System.Linq;
using MedievalExpansion.Example;
using Vintagestory.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MedievalExpansion.Tests
{
    /// <summary>The mod started in the stand-in on a fresh data folder, driven by the example's lines.</summary>
    public sealed class Play : IDisposable
    {
        public readonly string Data;
        public readonly GameServer Server;
        /// <summary>
        /// Only a folder this instance made is deleted; a folder passed in belongs to the caller.
        /// </summary>
        private readonly bool ownData;
        private readonly StringWriter output = new();
        private readonly Session session;

        /// <param name="data">a data folder to start on again; by default a new one, removed at the end</param>
        public Play(string configJson = null, string data = null)
        {
            ownData = data == null;
            Data = data ?? Path.Combine(Path.GetTempPath(), "me-test-" + Guid.NewGuid().ToString("N"));
            // The config is written before the server starts, so the mod reads it at startup.
            if (configJson != null)
            {
                Directory.CreateDirectory(Path.Combine(Data, "ModConfig", "medievalexpansion"));
                File.WriteAllText(Path.Combine(Data, "ModConfig", "medievalexpansion", "config.json"), configJson);
            }
            Server = new GameServer(Program.ModFolder, Data);
            Server.Start();
            session = new Session(Server, output);
        }

        /// <summary>Runs the lines and returns what the last one printed.</summary>
        public string Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                // Clearing before each line makes Run return only the last line's output.
                output.GetStringBuilder().Clear();
                session.Run(line);
            }
            return output.ToString().Trim();
        }

        /// <summary>
        /// The first word of the show output is the block code.
        /// </summary>
        public string Code(int x, int y, int z) => Run($"show {x} {y} {z}").Split(' ')[0];

        public void Dispose()
        {
            // Shutting down first means errors raised during shutdown also count. Any "Exception"
            // in the server or client log fails the test.
            Server.Shutdown();
            foreach (GameWorld world in new[] { Server.World, Server.ClientWorld })
            {
                Assert.DoesNotContain(world.Log.Lines, line => line.Contains("Exception"));
            }
            if (ownData) Directory.Delete(Data, true);
        }
    }
}

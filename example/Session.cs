using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.StandIn;

namespace MedievalExpansion.Example
{
    /// <summary>Reads one player's action a line and prints what it did.</summary>
    public class Session
    {
        public const string Usage =
            "actions: give CODE [COUNT] [KEY=VALUE ...] | set CODE X Y Z | place X Y Z [FACE] | use X Y Z [sneak] | ignite X Y Z SECONDS\n" +
            "         break X Y Z | step X Y Z | player X Y Z | mode creative|survival | wait MS | hours H | show X Y Z | hand | drops\n" +
            "         room X1 Y1 Z1 X2 Y2 Z2 | perish X Y Z | spawn CODE X Y Z | quit";

        private readonly GameServer server;
        private readonly TextWriter output;

        public Session(GameServer server, TextWriter output)
        {
            this.server = server;
            this.output = output;
        }

        /// <summary>Carries out one line; false once the player quits.</summary>
        public bool Run(string line)
        {
            // RemoveEmptyEntries lets several spaces stand between words, and a line of only
            // spaces gives no words at all.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with '#' keep the session going without doing
            // anything, so a file of actions can carry notes.
            if (words.Length == 0 || words[0].StartsWith('#')) return true;
            if (words[0] == "quit") return false;
            try
            {
                // Perform returns null for an unknown action or a bad argument, and the usage text
                // is printed in its place.
                output.WriteLine(Perform(words) ?? Usage);
            }
            catch (FormatException)
            {
                // int.Parse and float.Parse throw this for a word that is not a number, such as
                // "place a 64 3".
                output.WriteLine(Usage);
            }
            catch (IndexOutOfRangeException)
            {
                // Too few words make Pos or words[n] read past the end, e.g. "break 1 2" asks for
                // words[3].
                output.WriteLine(Usage);
            }
            catch (Exception e)
            {
                // Any other failure, such as one thrown inside the server, is printed whole and
                // the session goes on.
                output.WriteLine("error: " + e);
            }
            return true;
        }

        private static int Int(string word) => int.Parse(word, CultureInfo.InvariantCulture);
        /// <summary>
        /// Reads three words from index at: for "place 1 64 -3 north", Pos(words, 1) gives (1, 64,
        /// -3).
        /// </summary>
        private static BlockPos Pos(string[] words, int at) => new(Int(words[at]), Int(words[at + 1]), Int(words[at + 2]));

        private string Perform(string[] words)
        {
            switch (words[0])
            {
                case "give":
                    // The third word is the count unless it holds '=': "give CODE 5 a=b" gives 5,
                    // and "give CODE a=b" gives 1.
                    var count = words.Length > 2 && !words[2].Contains('=') ? Int(words[2]) : 1;
                    // Every word after the action that holds '=' becomes a (key, value) pair split
                    // at the first two parts, so "a=b=c" keeps only "b" as the value.
                    var attributes = words.Skip(1).Where(w => w.Contains('=')).Select(w => (w.Split('=')[0], w.Split('=')[1]));
                    return server.Give(words[1], count, attributes);
                case "set": return server.SetBlock(words[1], Pos(words, 2));
                case "place":
                    // Without a fifth word the face is UP; a face code that yields null prints the
                    // usage instead of placing.
                    BlockFacing face = words.Length > 4 ? BlockFacing.FromCode(words[4]) : BlockFacing.UP;
                    return face == null ? null : server.Place(Pos(words, 1), face);
                case "use":
                    // Only "sneak" is allowed as a fifth word, and its presence alone is passed on
                    // as the sneak flag.
                    if (words.Length > 4 && words[4] != "sneak") return null;
                    return server.Use(Pos(words, 1), words.Length > 4);
                case "ignite": return server.Ignite(Pos(words, 1), float.Parse(words[4], CultureInfo.InvariantCulture));
                case "break": return server.Break(Pos(words, 1));
                case "step": return server.Step(Pos(words, 1));
                case "player":
                    BlockPos at = Pos(words, 1);
                    // Centres the player on the block's column: at (3, 64, 7) the entity stands at
                    // (3.5, 64, 7.5).
                    server.Player.Entity.Pos = new Vec3d(at.X + 0.5, at.Y, at.Z + 0.5);
                    return "player at " + at;
                case "mode":
                    if (words[1] != "creative" && words[1] != "survival") return null;
                    server.Player.CurrentGameMode = words[1] == "creative" ? EnumGameMode.Creative : EnumGameMode.Survival;
                    return "mode " + words[1];
                case "wait":
                    server.Run(Int(words[1]), realTime: true);
                    return "waited " + words[1] + " ms";
                case "hours":
                    double hours = double.Parse(words[1], CultureInfo.InvariantCulture);
                    // Each hour is run as 120000 milliseconds with realTime false, so "hours 1.5"
                    // runs 180000 ms; the cast drops any fraction of a millisecond.
                    server.Run((long)(hours * 120000), realTime: false);
                    return $"{hours} hours passed, it is hour {server.World.Calendar.TotalHours:0.00}";
                case "show": return server.Show(Pos(words, 1));
                case "hand": return server.ShowHand();
                case "drops":
                    var drops = server.TakeDrops();
                    // An empty list prints "drops: none"; otherwise the entries are joined with ";
                    // ".
                    return drops.Count == 0 ? "drops: none" : "drops: " + string.Join("; ", drops);
                // The two corners come from words 1 to 3 and 4 to 6.
                case "room": return server.AddRoom(Pos(words, 1), Pos(words, 4));
                case "perish":
                    float? rate = server.PerishRate(Pos(words, 1));
                    // A null rate means there is no container at that position; otherwise the rate
                    // is printed with at most three decimals.
                    return rate == null ? "no container there" : "perish rate " + rate.Value.ToString("0.###", CultureInfo.InvariantCulture);
                case "spawn": return server.Spawn(words[1], Pos(words, 2));
                default: return null;
            }
        }
    }
}

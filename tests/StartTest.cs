/*
 * Checks what starting the mod on a test server leaves behind: default config files under
 * ModConfig/medievalexpansion, Harmony patches under the mod's id, and a live Repairer instance
 * that disposing the server clears. It also checks that negative config values are put back to
 * their defaults with one warning each.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using medievalexpansion.src.util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MedievalExpansion.Tests
{
    public class StartTest
    {
        /// <summary>
        /// Rereads the file from disk on each call, so the asserts see what was written.
        /// </summary>
        private static JObject Config(Play play, string name) =>
            JObject.Parse(File.ReadAllText(Path.Combine(play.Data, "ModConfig", "medievalexpansion", name + ".json")));

        [Fact]
        public void StartWritesDefaultsPatchesAndShutdownDisposes()
        {
            using (var play = new Play())
            {
                Assert.Equal(1.0, (double)Config(play, "config")["WaterWheelDamageMultiplier"]);
                Assert.True((bool)Config(play, "config")["EnableFloorPlates"]);
                // There is one file per wheel type, named waterwheelconfig.<type>.json.
                Assert.Equal(new[] { 30.0, 45, 85 }, new[] { "undershot", "breastshot", "overshot" }.Select(t => (double)Config(play, "waterwheelconfig." + t)["MaxStrength"]));
                Assert.Equal(new[] { 0.0, 0, 1 }, new[] { "undershot", "breastshot", "overshot" }.Select(t => (double)Config(play, "waterwheelconfig." + t)["TorqueBonus"]));
                Assert.True(Harmony.HasAnyPatches("de.syvolor.medievalexpansion.patch"));
                Assert.NotNull(Repairer.Instance);
            }
            // Read after the using block has disposed the server.
            Assert.Null(Repairer.Instance);
        }

        [Fact]
        public void NegativeConfigValueIsRestoredWithAWarning()
        {
            using var play = new Play("{ \"RoomRefrigeMultiplier\": -2, \"VanillaDoorsOpenedTimeMillis\": -1 }");
            Assert.Equal(0.5, (double)Config(play, "config")["RoomRefrigeMultiplier"]);
            Assert.Equal(7000, (long)Config(play, "config")["VanillaDoorsOpenedTimeMillis"]);
            // There are two invalid values, so two warnings.
            Assert.Equal(2, play.Server.World.Log.Lines.Count(l => l.Contains("Warning] Medieval expansion mod detected invalid value")));
        }
    }
}

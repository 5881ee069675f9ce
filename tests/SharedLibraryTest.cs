/*
 * Exercises shared helpers on a test server. Mod data files are written under ModConfig,
 * optionally in a sub folder and a world id folder, and are read back. An unparsable file is
 * logged and overwritten with defaults. Reflection reads private fields by name, the block
 * position comparer handles nulls, and claim data survives a protobuf round trip.
 */
using System;
using System.IO;
using gates.src;
using medievalexpansion.src.util;
using ProtoBuf;
using SharedLibrary;
using SharedLibrary.vsnetwork;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;

namespace MedievalExpansion.Tests
{
    public class SharedLibraryTest
    {
        [Fact]
        public void ModDataFilesGoIntoTheirSubFolderAndWorldIdFolderAndReadBack()
        {
            using var play = new Play();
            ICoreAPI api = play.Server.ServerApi;
            string config = Path.Combine(play.Data, "ModConfig");
            Assert.Equal(0, api.LoadOrCreateModDataFile<KeyBindSave>("keys.json", "sub", true).KeyCode);
            // With the flag set to true, the world id folder, 1 for the test world, is added below
            // the sub folder.
            Assert.True(File.Exists(Path.Combine(config, "sub", "1", "keys.json")));
            api.LoadOrCreateModDataFile<KeyBindSave>("keys.json", true);
            // Without a sub folder, the world id folder sits directly under ModConfig.
            Assert.True(File.Exists(Path.Combine(config, "1", "keys.json")));

            api.SaveModDataFile("keys.json", new KeyBindSave(42, true, false, true), "sub");
            KeyBindSave read = api.LoadOrCreateModDataFile<KeyBindSave>("keys.json", "sub");
            Assert.Equal((42, true, false, true), (read.KeyCode, read.UseAlt, read.UseCtrl, read.UseShift));
        }

        [Fact]
        public void AnUnreadableDataFileIsLoggedAndReplacedByDefaults()
        {
            using var play = new Play();
            string file = Path.Combine(play.Data, "ModConfig", "keys.json");
            // Broken JSON makes the load fail, so the fallback to defaults runs.
            File.WriteAllText(file, "{ not json");
            Assert.Equal(0, play.Server.ServerApi.LoadOrCreateModDataFile<KeyBindSave>("keys.json").KeyCode);
            Assert.Contains(play.Server.World.Log.Lines, line => line.Contains("Event] Failed loading file keys.json"));
            // The defaults are written back, so the file holds valid JSON afterwards.
            Assert.Contains("\"KeyCode\": 0", File.ReadAllText(file));
        }

        [Fact]
        public void ReflectorAndComparerHandleNullAndPrivateFields()
        {
            Assert.Throws<ArgumentNullException>(() => Reflector.GetFieldValue(null, "X"));
            // The auto-property ClaimedBy keeps its value in a backing field with this name, and
            // its default here is an empty string; an unknown name gives null instead of throwing.
            Assert.Equal("", new ClaimInfoData().GetFieldValue("<ClaimedBy>k__BackingField"));
            Assert.Null(new ClaimInfoData().GetFieldValue("missing"));

            var comparer = new BlockPosComparer();
            // Two nulls count as equal, and a null against a position does not, in either order.
            Assert.True(comparer.Equals(null, null));
            Assert.False(comparer.Equals(new BlockPos(1, 2, 3), null));
            Assert.False(comparer.Equals(null, new BlockPos(1, 2, 3)));
            Assert.True(comparer.Equals(new BlockPos(1, 2, 3), new BlockPos(1, 2, 3)));
        }

        [Fact]
        public void ClaimInfoDataRoundTripsThroughProtobuf()
        {
            var stream = new MemoryStream();
            Serializer.Serialize(stream, new ClaimInfoData { ClaimedBy = "syvolor", RequesteBlockPos = new BlockPos(4, 5, -6) });
            // Serialize leaves the stream at its end, so it must be rewound before reading, or
            // nothing would be read.
            stream.Position = 0;
            ClaimInfoData read = Serializer.Deserialize<ClaimInfoData>(stream);
            Assert.Equal("syvolor", read.ClaimedBy);
            Assert.Equal(new BlockPos(4, 5, -6), read.RequesteBlockPos);
        }
    }
}

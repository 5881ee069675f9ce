/*
 * Checks the multi-block gate, portcullis and drawbridge. Each one is placed on a soil floor,
 * opened and closed by using one of its spacer blocks, and removed entirely when that spacer is
 * broken. It also checks where placement is refused, and that the single spacerBlockName attribute
 * serves both spacer orientations.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using gates.src.block;
using gates.src.blockentity;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Xunit;

namespace MedievalExpansion.Tests
{
    public class GateTest
    {
        /// <summary>
        /// Soil covers x and z 0 to 4 at y 0. The player stands at 0 1 4, and the closed north
        /// model goes at 0 1 0.
        /// </summary>
        private static Play Wall(string kind)
        {
            var play = new Play();
            for (int x = 0; x <= 4; x++)
                for (int z = 0; z <= 4; z++)
                    play.Run($"set game:soil {x} 0 {z}");
            play.Run("player 0 1 4", $"give medievalexpansion:{kind}-model-closed-north 2");
            Assert.Equal($"placed medievalexpansion:{kind}-model-closed-north", play.Run("place 0 1 0"));
            return play;
        }

        /// <summary>
        /// Collects the mod's block codes in the box from 0 1 -2 to 2 3 0. That box covers the
        /// gate's 3x3 face at z 0 plus the two rows behind it, where the drawbridge's horizontal
        /// spacers lie.
        /// </summary>
        private static List<string> Parts(Play play)
        {
            var codes = new List<string>();
            play.Server.World.WalkBlocks(new BlockPos(0, 1, -2), new BlockPos(2, 3, 0), (block, x, y, z) =>
            {
                if (block.Code.Domain == "medievalexpansion") codes.Add(block.Code.Path);
            });
            return codes;
        }

        /// <summary>
        /// Using a spacer rather than the model shows that the whole structure answers as one. The
        /// 300 ms pause lets whileOpening look at the client mid-animation, and the total of 1.4 s
        /// gives the animation time to finish before the parts are checked.
        /// </summary>
        private static void OpensClosesAndBreaksAsOne(Play play, int parts, string spacer, System.Action whileOpening = null)
        {
            Assert.Equal(parts, Parts(play).Count);
            play.Run($"use {spacer}", "wait 300");
            whileOpening?.Invoke();
            play.Run("wait 1100");
            Assert.All(Parts(play), code => Assert.Contains("-opened-", code));
            play.Run($"use {spacer}", "wait 1400");
            Assert.All(Parts(play), code => Assert.Contains("-closed-", code));
            play.Run($"break {spacer}");
            Assert.Empty(Parts(play));
        }

        [Fact]
        public void GateOpensClosesAndBreaksAsOneWhileTheClientAnimates()
        {
            using Play play = Wall("gate");
            OpensClosesAndBreaksAsOne(play, 9, "2 3 0", () =>
            {
                var clientModel = play.Server.ClientWorld.GetBlockEntity(new BlockPos(0, 1, 0));
                // AnimUtil is not public, so it is read by reflection from the client copy of the
                // model's block entity.
                var anim = (BlockEntityAnimationUtil)typeof(AbstractMultiBlockEntity)
                    .GetProperty("AnimUtil", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(clientModel);
                Assert.Contains("open", anim.activeAnimationsByAnimCode.Keys);
            });
        }

        [Fact]
        public void PortcullisOpensClosesAndBreaksAsOne()
        {
            using Play play = Wall("portcullis");
            OpensClosesAndBreaksAsOne(play, 9, "1 2 0");
        }

        [Fact]
        public void DrawbridgeWithVerticalAndHorizontalSpacersOpensClosesAndBreaksAsOne()
        {
            using Play play = Wall("drawbridge");
            Assert.Equal(8, Parts(play).Count(code => code.Contains("spacerh")));
            OpensClosesAndBreaksAsOne(play, 15, "2 1 -2");
        }

        /// <summary>
        /// These subclasses only expose the protected spacer name methods of the block and of its
        /// block entity.
        /// </summary>
        private class SharedSpacerName : Drawbridge
        {
            public (string, string) Read() => (SpacerBlockNameHorizontal(), SpacerBlockNameVertical());
        }

        private class SharedSpacerNameEntity : DrawbridgeEntity
        {
            public (string, string) Read(Block block)
            {
                // The entity reads the spacer names through OwnBlock, so the block is set first.
                OwnBlock = block;
                return (SpacerBlockNameHorizontal(), SpacerBlockNameVertical());
            }
        }

        [Fact]
        public void TheSharedSpacerNameServesBothOrientations()
        {
            // Only spacerBlockName is given, and both the horizontal and the vertical name fall
            // back to it.
            var block = new SharedSpacerName { Attributes = new JsonObject(JToken.Parse("{ spacerBlockName: 'wallspacer' }")) };
            Assert.Equal(("wallspacer", "wallspacer"), block.Read());
            Assert.Equal(("wallspacer", "wallspacer"), new SharedSpacerNameEntity().Read(block));
        }

        [Fact]
        public void PlacementNeedsATopFaceAndAFreeWall()
        {
            using Play play = Wall("gate");
            // At x -1 there is no soil under the model, so it has no top face to stand on.
            Assert.Equal("refused", play.Run("place -1 1 0"));
            Assert.Equal("refused", play.Run("place 0 1 3 north"));
            Assert.Equal("game:air", play.Code(0, 1, 3));
            // The refused placements leave the first gate's nine parts as they were.
            Assert.Equal(9, Parts(play).Count);
        }
    }
}

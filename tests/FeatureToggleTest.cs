/*
 * Checks the three feature switches in the mod's config: turned off, they remove both grid recipes
 * and the ice mix and floor plate creative tabs, refuse aurochs spawns and ice mix placement, and
 * leave gates alone. Both starts use one data folder. The aurochs spawned in the first run is
 * saved when that run shuts down, so the second start shows it was not brought back.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace MedievalExpansion.Tests
{
    public class FeatureToggleTest
    {
        [Fact]
        public void DisabledFeaturesLoseTheirRecipesPlacementCreativeTabsAndAurochs()
        {
            string data = Path.Combine(Path.GetTempPath(), "me-test-toggles-" + System.Guid.NewGuid().ToString("N"));
            using (var first = new Play(null, data))
            {
                Assert.Equal(2, first.Server.World.GridRecipes.Count);
                Assert.Equal("spawned medievalexpansion:aurochs", first.Run("spawn medievalexpansion:aurochs 1 1 1"));
            }
            using (var play = new Play("{ \"EnableAurochs\": false, \"EnableIceMix\": false, \"EnableFloorPlates\": false }", data))
            {
                Assert.Empty(play.Server.World.GridRecipes);
                Assert.Empty(play.Server.World.LoadedEntities);
                Assert.Equal("refused medievalexpansion:aurochs", play.Run("spawn medievalexpansion:aurochs 1 1 1"));

                // The disabled pile cannot be placed: it stays in hand and the player gets exactly
                // one message.
                play.Run("give medievalexpansion:grasicemixpile", "place 0 1 0");
                Assert.Equal("game:air", play.Code(0, 1, 0));
                Assert.Equal("hand: 1x medievalexpansion:grasicemixpile {}", play.Run("hand"));
                Assert.Equal("Ice mix is disabled by server config.", play.Server.Player.Messages.Single());

                Assert.Null(play.Server.Find("medievalexpansion:grasicemix").CreativeInventoryTabs);
                Assert.Null(play.Server.Find("medievalexpansion:floorplate-up-north").CreativeInventoryTabs);
                Assert.NotNull(play.Server.Find("medievalexpansion:gate-model-closed-north").CreativeInventoryTabs);
            }
            // The folder was passed to Play, so Play leaves it in place and the test removes it.
            Directory.Delete(data, true);
        }
    }
}

/*
 * Menu tests that start the game through GameRunner, drive a pad with ToMain, Pick, Press, Push
 * and Axis, and poll with WaitUntil until the menu name or the game's state matches. Saving and
 * loading are checked through the queued Game.Operations list. A test waits for that list to empty
 * after leaving Options, changes a value in memory, then queues LoadOptions, so only the file
 * written under runner.Storage can bring the expected value back. The static
 * MenuScreen.mainPlayerIndex shows which pad pressed Start.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Neon_Paddles;
using Neon_Paddles.Screens;
using Xunit;

namespace NeonPaddles.Tests
{
    public class MenuTests
    {
        [Fact]
        public void PressingStartMakesThatPadTheMainPlayer()
        {
            GameRunner runner = GameRunner.Start();
            runner.ToMain();
            // The runner's pad is expected to be registered as PlayerIndex.One once ToMain
            // returns.
            Assert.Equal(PlayerIndex.One, MenuScreen.mainPlayerIndex);
        }

        [Fact]
        public void BackLeavesAMenuForTheScreenItNames()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.Pick(pad, 0);
            runner.WaitUntil(() => runner.Menu == "Play", "the Play menu");
            runner.Press(pad, GameRunner.B);
            runner.WaitUntil(() => runner.Menu == "Main", "the Main menu again");
        }

        [Fact]
        public void TheMusicVolumeIsSavedWhenOptionsIsLeftAndLoadedBack()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.Pick(pad, 1);
            runner.WaitUntil(() => runner.Menu == "Options", "the Options menu");
            // Moves down until the second Options entry, at index 1, is selected, so the stick
            // push below acts on that entry.
            while (runner.Game.MenuScreens["Options"].OptionSelected != 1)
            {
                runner.Press(pad, GameRunner.DPadDown);
            }
            int volume = runner.Game.Config.MusicVolume;
            runner.Push(pad, GameRunner.LeftX, -32768);
            // The test expects the volume to step down and wrap around: 2 becomes 1, and 0 becomes
            // 3.
            int lowered = volume == 0 ? 3 : volume - 1;
            runner.WaitUntil(() => runner.Game.Config.MusicVolume == lowered, "the lower volume");

            runner.Press(pad, GameRunner.B);
            string file = Path.Combine(runner.Storage, "Neon Paddles", "options.sav");
            // An empty Operations list means the save queued by leaving Options has run.
            runner.WaitUntil(() => File.Exists(file) && runner.Game.Operations.Count == 0, "options.sav");

            // Restoring the old value in memory first means a later match with the lowered value
            // can only come from the loaded file.
            runner.Game.Config.MusicVolume = volume;
            runner.Game.Operations.Add(Game1.OperationType.LoadOptions);
            runner.WaitUntil(() => runner.Game.Config.MusicVolume == lowered, "the saved volume");
        }

        [Fact]
        public void VersusWithoutARightPlayerShowsItsRequisites()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.OpenVersusControllers(pad);
            runner.Press(pad, GameRunner.A);
            runner.WaitUntil(() => Guide.IsVisible, "the requisites message");
            Assert.Equal("Versus mode needs a player on each side.", runner.Game.TextMessage);
            runner.Press(pad, GameRunner.A);
            runner.WaitUntil(() => !Guide.IsVisible, "the message to close");
            Assert.Equal("Controllers Config", runner.Menu);
        }
    
        [Fact]
        public void TheScreenAreaStopsAtTheLeftEdgeAndIsSavedWithTheOptions()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.Pick(pad, 1);
            runner.WaitUntil(() => runner.Menu == "Options", "the Options menu");
            runner.Pick(pad, 0);
            runner.WaitUntil(() => runner.Menu == "Screen Size", "the Screen Size menu");
            runner.Axis(pad, GameRunner.LeftX, -32768);
            runner.WaitUntil(() => runner.Game.Config.ScreenArea.X == 0, "the left edge");
            // Holding the stick left a while longer shows that X stays at 0 instead of going past
            // the edge.
            System.Threading.Thread.Sleep(300);
            runner.Axis(pad, GameRunner.LeftX, 0);
            Assert.Equal(0, runner.Game.Config.ScreenArea.X);

            runner.Press(pad, GameRunner.B);
            runner.WaitUntil(() => runner.Menu == "Options", "the Options menu again");
            runner.Press(pad, GameRunner.B);
            runner.WaitUntil(() => runner.Menu == "Main" && runner.Game.Operations.Count == 0, "the options saved");
            // The area is reset so that the load, not the value already in memory, brings X back
            // to 0; the second reset returns the area to its reset value once the check is done.
            runner.Game.Config.ResetScreenArea();
            runner.Game.Operations.Add(Game1.OperationType.LoadOptions);
            runner.WaitUntil(() => runner.Game.Config.ScreenArea.X == 0, "the saved area");
            runner.Game.Config.ResetScreenArea();
        }

        [Fact]
        public void HelpPagesTurnWithTheStickAndStopAtTheLast()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.Pick(pad, 3);
            runner.WaitUntil(() => runner.Menu == "Help_1", "the first help page");
            runner.Push(pad, GameRunner.LeftX, 32767);
            runner.WaitUntil(() => runner.Menu == "Help_2", "the second help page");
            runner.Push(pad, GameRunner.LeftX, 32767);
            // Pushing right again on the second page leaves the menu on that page.
            Assert.Equal("Help_2", runner.Menu);
            runner.Push(pad, GameRunner.LeftX, -32768);
            runner.WaitUntil(() => runner.Menu == "Help_1", "the first help page again");
        }
}
}

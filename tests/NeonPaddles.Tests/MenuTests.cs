using Microsoft.Xna.Framework;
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
            var pad = runner.Pad(PlayerIndex.One);
            runner.Press(pad, GameRunner.StartButton);
            runner.WaitUntil(() => runner.Menu == "Main", "the Main menu");
            Assert.Equal(PlayerIndex.One, MenuScreen.mainPlayerIndex);
        }
    }
}

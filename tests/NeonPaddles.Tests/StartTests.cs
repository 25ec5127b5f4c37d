/*
 * Starting the game must put GamerServicesComponent first among its components and leave no
 * LoadingError in the queued operations.
 */
using Microsoft.Xna.Framework.GamerServices;
using Neon_Paddles;
using Xunit;

namespace NeonPaddles.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheGameLoadsItsContentAndReachesPressStart()
        {
            GameRunner runner = GameRunner.Start();
            Assert.IsType<GamerServicesComponent>(runner.Game.Components[0]);
            Assert.DoesNotContain(Game1.OperationType.LoadingError, runner.Game.Operations);
        }
    }
}

using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace NeonPaddles.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheGameStartsWithTheGamerServicesComponentFirst()
        {
            using (GameRunner runner = new GameRunner())
            {
                runner.WaitUntil(() => runner.Game.Components.Count > 0, "the components");
                Assert.IsType<GamerServicesComponent>(runner.Game.Components[0]);
            }
        }
    }
}

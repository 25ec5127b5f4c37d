/*
 * Runs the Exit test last and checks that picking the fifth Main menu option (index 4) ends the
 * shared game. The orderer sorts collections by a bool key with false first. OrderBy is stable, so
 * every collection whose name lacks ExitTests keeps its order ahead of it.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("NeonPaddles.Tests.ExitLast", "NeonPaddles.Tests")]

namespace NeonPaddles.Tests
{
    /// <summary>
    /// Exit ends the one game all tests share, so its test runs after every other.
    /// </summary>
    public class ExitLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(collection => collection.DisplayName.Contains(nameof(ExitTests)));
        }
    }

    public class ExitTests
    {
        [Fact]
        public void ExitOnTheMainMenuEndsTheProgram()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.Pick(pad, 4);
            runner.WaitUntil(() => runner.Ended, "the game to end");
        }
    }
}

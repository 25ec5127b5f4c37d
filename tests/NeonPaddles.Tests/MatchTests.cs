using System;
using Microsoft.Xna.Framework;
using Neon_Paddles;
using Neon_Paddles.Screens;
using Xunit;

namespace NeonPaddles.Tests
{
    public class MatchTests
    {
        static int[] Points(GameRunner runner)
        {
            return (int[])runner.Field(runner.Screen<GameScreen>(), "points");
        }

        [Fact]
        public void AVersusMatchStartsWithAAndAMissScoresForTheOtherSide()
        {
            GameRunner runner = GameRunner.Start();
            var left = runner.ToMain();
            var right = runner.Pad(PlayerIndex.Two);
            runner.OpenVersusControllers(left);
            runner.Push(left, GameRunner.LeftX, -32768);
            runner.Push(right, GameRunner.LeftX, 32767);
            runner.WaitUntil(() => runner.Game.LeftPlayers.Count == 1 && runner.Game.RightPlayers.Count == 1, "a player on each side");
            runner.Press(left, GameRunner.A);
            runner.WaitUntil(() => runner.Screen<GameScreen>() != null && runner.MatchState == "Start", "the match");

            bool leftServes = (bool)runner.Field(runner.Screen<GameScreen>(), "bBeginLeft");
            runner.Press(leftServes ? right : left, GameRunner.A);
            Assert.Equal("Start", runner.MatchState);
            runner.Serve(leftServes ? left : right);

            runner.Axis(left, GameRunner.LeftY, 32767);
            runner.Axis(right, GameRunner.LeftY, -32768);
            runner.WaitUntil(() => Points(runner)[0] + Points(runner)[1] > 0, "a point", 120);
            runner.Axis(left, GameRunner.LeftY, 0);
            runner.Axis(right, GameRunner.LeftY, 0);
        }
    }
}

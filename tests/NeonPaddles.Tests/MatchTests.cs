/*
 * Drives matches through the one shared running game with virtual pads and checks the rules by
 * reading the match screen's private fields through reflection. The tests cover match point,
 * practice settings, pause and the special shot. Each test begins from Press Start through
 * GameRunner.Start. Points returns the screen's own array object, so writing into it changes the
 * live score.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Threading;
using Neon_Paddles;
using Neon_Paddles.Backgrounds;
using Neon_Paddles.Gameplay;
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
        public void AVersusMatchStartsWithAAndTheMissAtMatchPointEndsIt()
        {
            GameRunner runner = GameRunner.Start();
            var left = runner.ToMain();
            var right = runner.Pad(PlayerIndex.Two);
            runner.OpenVersusControllers(left);
            // Pad One pushes its stick left and pad Two pushes right to take a side each. The wait
            // below confirms exactly one player per side.
            runner.Push(left, GameRunner.LeftX, -32768);
            runner.Push(right, GameRunner.LeftX, 32767);
            runner.WaitUntil(() => runner.Game.LeftPlayers.Count == 1 && runner.Game.RightPlayers.Count == 1, "a player on each side");
            runner.StartMatch(left);
            int pointsWin = (int)runner.Field(runner.Screen<GameScreen>(), "pointsWin");
            // Both scores are set one short of pointsWin, so the next point ends the match. For
            // example, with pointsWin 5 both scores show 4, and the wait below looks for a total
            // of 2*5-1 = 9.
            Points(runner)[0] = Points(runner)[1] = pointsWin - 1;

            bool leftServes = (bool)runner.Field(runner.Screen<GameScreen>(), "bBeginLeft");
            // A from the pad that is not serving must leave the match in Start. Only the server's
            // A, sent by Serve, begins play.
            runner.Press(leftServes ? right : left, GameRunner.A);
            Assert.Equal("Start", runner.MatchState);
            runner.Serve(leftServes ? left : right);

            // Both sticks are held fully in opposite directions, and nothing steers the paddles
            // after the ball. The wait allows up to 120 seconds for the point.
            runner.Axis(left, GameRunner.LeftY, 32767);
            runner.Axis(right, GameRunner.LeftY, -32768);
            runner.WaitUntil(() => Points(runner)[0] + Points(runner)[1] == 2 * pointsWin - 1, "the winning point", 120);
            // The axes are centred before asserting, because the same pads are reused by later
            // tests.
            runner.Axis(left, GameRunner.LeftY, 0);
            runner.Axis(right, GameRunner.LeftY, 0);
            var screen = runner.Screen<GameScreen>();
            // Scoring at match point moves the match straight to ShowingPosters with bGameOver
            // set.
            Assert.Equal("ShowingPosters", runner.MatchState);
            Assert.True((bool)runner.Field(screen, "bGameOver"));
            runner.WaitUntil(() => ((System.Collections.ICollection)runner.Field(screen, "postersPassive")).Count == 0, "the Wins and Lose posters");
            runner.Press(right, GameRunner.Y);
            runner.WaitUntil(() => runner.Menu == "Config_Versus Mode", "the Versus configuration");
        }

        [Fact]
        public void PracticeDrawsTheChosenBackgroundPlaysThePlaylistAndAMissIsNoGameOver()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.OpenPractice(pad);
            var scenario = runner.Game.MenuScreens["Config_Practice Mode"];
            // The D-pad scrolls to option 11, and the stick steps its value until it reaches 1.
            // The asserts below expect a TurboSphere background and a wall.
            while (scenario.OptionSelected != 11)
            {
                runner.Press(pad, GameRunner.DPadDown);
            }
            while (scenario.Options[11].OptionSelected != 1)
            {
                runner.Push(pad, GameRunner.LeftX, 32767);
            }
            runner.Pick(pad, 18);
            runner.WaitUntil(() => runner.Menu == "Controllers Config", "the controllers");
            runner.Push(pad, GameRunner.LeftX, -32768);
            runner.StartMatch(pad);
            Assert.Equal(Background3D.Background3DType.TurboSphere, runner.Game.BackGround.Type);
            Assert.NotNull(runner.Field(runner.Screen<GameScreen>(), "wall"));
            runner.WaitUntil(() => ((Microsoft.Xna.Framework.Audio.Cue)runner.Field(runner.Game.Sound, "music")).Name.StartsWith("bgm"), "the match playlist");

            runner.Serve(pad);
            runner.Axis(pad, GameRunner.LeftY, -32768);
            // In practice a miss only drives the score below zero, so the match must still be
            // Playing afterwards.
            runner.WaitUntil(() => Points(runner)[0] < 0, "a miss", 120);
            runner.Axis(pad, GameRunner.LeftY, 0);
            Assert.Equal("Playing", runner.MatchState);
        }

        [Fact]
        public void StartPausesAndStartResumesAfterTheCountdown()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.OpenPractice(pad);
            runner.Pick(pad, 18);
            runner.WaitUntil(() => runner.Menu == "Controllers Config", "the controllers");
            runner.Push(pad, GameRunner.LeftX, -32768);
            runner.StartMatch(pad);
            runner.Serve(pad);
            runner.Press(pad, GameRunner.StartButton);
            runner.WaitUntil(() => runner.MatchState == "Pause", "the pause");
            // After half a second the state must still be Pause, so the pause holds without
            // further input.
            Thread.Sleep(500);
            Assert.Equal("Pause", runner.MatchState);
            runner.Press(pad, GameRunner.StartButton);
            // Right after the second Start the state is still Pause; it turns to Playing only
            // later.
            Assert.Equal("Pause", runner.MatchState);
            runner.WaitUntil(() => runner.MatchState == "Playing", "play to resume");
        }
    
        [Fact]
        public void WithFullEnergyLBFiresASpecialShotOnTheNextHit()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.OpenPractice(pad);
            runner.Pick(pad, 18);
            runner.WaitUntil(() => runner.Menu == "Controllers Config", "the controllers");
            runner.Push(pad, GameRunner.LeftX, -32768);
            runner.StartMatch(pad);
            runner.Serve(pad);
            var paddle = ((List<Paddle>)runner.Field(runner.Screen<GameScreen>(), "paddles"))[0];
            // Energy is set to full by hand. LB is held while Follow steers the paddle onto the
            // ball, and a drop below full is taken as the special shot firing on the hit.
            paddle.Energy.Value = GameScreen.EnergyFull;
            runner.Hold(pad, GameRunner.LeftShoulder, true);
            runner.Follow(pad, paddle, () => paddle.Energy.Value < GameScreen.EnergyFull, "the special shot");
            // LB is let go afterwards so the held button does not carry into later tests.
            runner.Hold(pad, GameRunner.LeftShoulder, false);
        }
    }
}

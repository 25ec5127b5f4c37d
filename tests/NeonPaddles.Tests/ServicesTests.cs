/*
 * Tests for the Guide services (sign-in, marketplace and message boxes) and for Score mode. They
 * drive the game through GameRunner and set private GameScreen fields by reflection to reach a
 * match state quickly, such as no lives left or one hit short of a stage. SetPaid flips the
 * Guide's private static trial flag, and each test that sets it restores trial mode in a finally
 * block so later tests start in trial. OpenScoreConfig is the shared route into the Score
 * configuration, and LoseTheLastLife ends a started match. Saves are detected by deleting a file
 * under runner.Storage and waiting for it to reappear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Neon_Paddles.Gameplay;
using Neon_Paddles.Screens;
using Xunit;

namespace NeonPaddles.Tests
{
    public class ServicesTests
    {
        /// <summary>
        /// Only tests may make the store stand-in answer paid.
        /// </summary>
        static void SetPaid(bool paid)
        {
            // The field holds the opposite of paid, and the target is null because the field is
            // static.
            typeof(Guide).GetField("isTrialMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, !paid);
        }

        /// <summary>
        /// Opens Config_Score Mode from the Main menu, signing pad One in when the game asks.
        /// </summary>
        static void OpenScoreConfig(GameRunner runner, IntPtr pad)
        {
            runner.Pick(pad, 0);
            runner.WaitUntil(() => runner.Menu == "Play", "the Play menu");
            runner.Pick(pad, 0);
            // Sign-in runs only when pad One has no gamer yet: first the notice, then the sign-in
            // pane, each confirmed with A. The gamertag is expected to be the user's name, and
            // once the queue empties the game is back at Play, so the first entry is picked again.
            if (Gamer.SignedInGamers[PlayerIndex.One] == null)
            {
                runner.WaitUntil(() => Guide.IsVisible, "the sign-in notice");
                runner.Press(pad, GameRunner.A);
                runner.WaitUntil(() => Guide.IsVisible, "the sign-in pane");
                runner.Press(pad, GameRunner.A);
                runner.WaitUntil(() => Gamer.SignedInGamers[PlayerIndex.One] != null, "the sign-in");
                Assert.Equal(Environment.UserName, runner.Game.PlayerData.Gamer.Gamertag);
                runner.WaitUntil(() => runner.Menu == "Play" && runner.Game.Operations.Count == 0, "the Play menu again");
                runner.Pick(pad, 0);
            }
            runner.WaitUntil(() => runner.Menu == "Config_Score Mode", "the Score configuration");
        }

        /// <summary>
        /// Leaves the Score match on its last life with the given score, serves and steers pad One's paddle away from the ball until the game is over.
        /// </summary>
        static void LoseTheLastLife(GameRunner runner, IntPtr pad, GameScreen screen, uint score)
        {
            ((int[])runner.Field(screen, "points"))[0] = 0;
            // Setting uiScore directly gives the game over a known score to look for in the high
            // scores.
            screen.GetType().GetField("uiScore", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, score);
            runner.Serve(pad);
            var paddle = ((List<Paddle>)runner.Field(screen, "paddles"))[0];
            runner.Follow(pad, paddle, () => (bool)runner.Field(screen, "bGameOver"), "the game over", true);
        }

        [Fact]
        public void TheUnlockBoxOpensAMarketplaceThatNeverUnlocks()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.Press(pad, GameRunner.X);
            runner.WaitUntil(() => Guide.IsVisible, "the unlock box");
            runner.Press(pad, GameRunner.A);
            // Once the MarketPlace operation has left the queue, the visible Guide is the
            // marketplace itself.
            runner.WaitUntil(() => Guide.IsVisible && !runner.Game.Operations.Contains(Neon_Paddles.Game1.OperationType.MarketPlace), "the marketplace");
            runner.Press(pad, GameRunner.A);
            runner.WaitUntil(() => !Guide.IsVisible && runner.Game.Operations.Count == 0, "the marketplace to close");
            // Confirming the marketplace still leaves the game in trial mode.
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void TheTrialStagePickerStartsScoreModeAtStage43AndItsGameOverLeavesTheHighScores()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            OpenScoreConfig(runner, pad);
            runner.Press(pad, GameRunner.X);
            runner.WaitUntil(() => Guide.IsVisible, "the stage picker");
            runner.Press(pad, GameRunner.DPadRight);
            runner.Press(pad, GameRunner.DPadRight);
            runner.Press(pad, GameRunner.A);
            runner.WaitUntil(() => runner.Menu == "Controllers Config", "the controllers");
            // Two steps right in the picker give selection 42, which is the zero-based index of
            // stage 43 named by the test.
            Assert.Equal(42, runner.Game.MenuScreens["Config_Score Mode"].Options[0].OptionSelected);

            runner.StartMatch(pad);
            var screen = runner.Screen<GameScreen>();
            LoseTheLastLife(runner, pad, screen, 165000u);
            // In trial mode, the game over does not add the score to the table.
            Assert.False(runner.Game.HighScores.Contains(Environment.UserName, 165000));
        }

        [Fact]
        public void QuittingAPaidScoreMatchSavesThePlayerData()
        {
            GameRunner runner = GameRunner.Start();
            // Paid mode must be set before the match starts, and the finally block puts trial mode
            // back even if an assertion fails.
            SetPaid(true);
            try
            {
                var pad = runner.ToMain();
                OpenScoreConfig(runner, pad);
                runner.Pick(pad, 3);
                runner.WaitUntil(() => runner.Menu == "Controllers Config", "the controllers");
                runner.Press(pad, GameRunner.A);
                runner.WaitUntil(() => runner.Screen<GameScreen>() != null && runner.MatchState == "Start", "the match");
                runner.Serve(pad);
                runner.Press(pad, GameRunner.StartButton);
                runner.WaitUntil(() => runner.MatchState == "Pause", "the pause");
                runner.Press(pad, GameRunner.B);
                // pauseCounter reaching 2 marks the quit choice, which A then confirms.
                runner.WaitUntil(() => (int)runner.Field(runner.Screen<GameScreen>(), "pauseCounter") == 2, "the quit options");
                runner.Press(pad, GameRunner.A);
                string file = Path.Combine(runner.Storage, "Neon Paddles", "playerdata.sav");
                runner.WaitUntil(() => File.Exists(file) && runner.Menu != null, "playerdata.sav and the menu");
            }
            finally
            {
                SetPaid(false);
            }
        }
    
        [Fact]
        public void APaidScoreGameOverSavesTheHighScoreAndPlayerDataAndXRestartsFromTheFirstStage()
        {
            GameRunner runner = GameRunner.Start();
            SetPaid(true);
            try
            {
                var pad = runner.ToMain();
                OpenScoreConfig(runner, pad);
                runner.Pick(pad, 3);
                runner.StartMatch(pad);
                var screen = runner.Screen<GameScreen>();
                int first = runner.Game.MatchConfig.Level;
                string playerData = Path.Combine(runner.Storage, "Neon Paddles", "playerdata.sav");
                string options = Path.Combine(runner.Storage, "Neon Paddles", "options.sav");
                // Both files are removed so that their reappearance shows this game over wrote
                // them.
                File.Delete(playerData);
                File.Delete(options);
                LoseTheLastLife(runner, pad, screen, 160000u);
                runner.WaitUntil(() => File.Exists(playerData) && File.Exists(options), "playerdata.sav and options.sav");
                Assert.True(runner.Game.PlayerData.HighScore >= 160000);
                Assert.True(runner.Game.HighScores.Contains(Environment.UserName, runner.Game.PlayerData.HighScore));

                // The test waits for the game-over posters to clear. Level is then moved on by
                // one, so a restart at first shows that X returns to the first stage. X is pressed
                // on every poll while bGameOver holds, until the state is Start.
                runner.WaitUntil(() => ((System.Collections.ICollection)runner.Field(screen, "postersPassive")).Count == 0, "the game-over posters");
                runner.Game.MatchConfig.Level = first + 1;
                runner.WaitUntil(() =>
                {
                    if ((bool)runner.Field(screen, "bGameOver"))
                    {
                        runner.Press(pad, GameRunner.X);
                    }
                    return runner.MatchState == "Start";
                }, "a new game");
                Assert.Equal(first, runner.Game.MatchConfig.Level);
                // Pad One's points are back at 15 after the restart, where LoseTheLastLife had set
                // them to 0.
                Assert.Equal(15, ((int[])runner.Field(screen, "points"))[0]);
            }
            finally
            {
                SetPaid(false);
            }
        }

        [Fact]
        public void TheBestScoreIsInsertedOnceAndThenNamedAsAlreadyThere()
        {
            GameRunner runner = GameRunner.Start();
            SetPaid(true);
            try
            {
                var pad = runner.ToMain();
                OpenScoreConfig(runner, pad);
                runner.Press(pad, GameRunner.B);
                runner.Press(pad, GameRunner.B);
                runner.WaitUntil(() => runner.Menu == "Main", "the Main menu");
                // A best score of 170000 is set directly, so the insert works with a known score.
                runner.Game.PlayerData.HighScore = 170000;
                string options = Path.Combine(runner.Storage, "Neon Paddles", "options.sav");
                File.Delete(options);
                runner.Pick(pad, 2);
                runner.WaitUntil(() => runner.Menu == "High Scores", "the high scores");
                // Two inserts of the same name and score: the first adds them and rewrites
                // options.sav, and the second ends in the already-there message checked below.
                for (int insert = 0; insert < 2; insert++)
                {
                    runner.Press(pad, GameRunner.X);
                    runner.WaitUntil(() => Guide.IsVisible, "the insert box");
                    runner.Press(pad, GameRunner.DPadRight);
                    runner.Press(pad, GameRunner.A);
                    runner.WaitUntil(() => runner.Game.Operations.Count == 0, "the insert");
                }
                Assert.True(runner.Game.HighScores.Contains(Environment.UserName, 170000));
                Assert.True(File.Exists(options));
                runner.WaitUntil(() => Guide.IsVisible, "the message");
                Assert.Equal("This name and score are already in the high scores table.", runner.Game.TextMessage);
                runner.Press(pad, GameRunner.A);
            }
            finally
            {
                SetPaid(false);
            }
        }

        [Fact]
        public void AHigherScoreGoesAboveTheLowerOneOfAShortTable()
        {
            var table = new Neon_Paddles.HighScores();
            // The table is cleared first so it holds only the entries added here.
            table.Clear();
            table.Add("Lower", 15000);
            // Add returns the row the score went to: 30000 beats 15000, so it takes row 0 and
            // moves Lower down to row 1.
            Assert.Equal(0, table.Add("Higher", 30000));
            Assert.Equal("Lower", table[1].Name);
        }

        [Fact]
        public void TheLastHitOfAStageScoresAndMovesToTheNextStage()
        {
            GameRunner runner = GameRunner.Start();
            SetPaid(true);
            try
            {
                var pad = runner.ToMain();
                OpenScoreConfig(runner, pad);
                runner.Pick(pad, 3);
                runner.StartMatch(pad);
                var screen = runner.Screen<GameScreen>();
                int first = runner.Game.MatchConfig.Level;
                BallSpeeds speed = runner.Game.StagesConfig[first].BallSpeed;
                // The test expects a stage to take 30 hits, 25 at Medium speed and 20 at Slow.
                // hits is set one short, so a single return ends the stage; for example, Slow
                // gives 20 and hits starts at 19.
                int hitsToGo = 30 - (speed == BallSpeeds.Medium ? 5 : speed == BallSpeeds.Slow ? 10 : 0);
                screen.GetType().GetField("hits", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, hitsToGo - 1);
                runner.Serve(pad);
                var paddle = ((List<Paddle>)runner.Field(screen, "paddles"))[0];
                // Follow is called without the final flag that LoseTheLastLife passes, and waits
                // until Level moves to the next stage.
                runner.Follow(pad, paddle, () => runner.Game.MatchConfig.Level == first + 1, "the next stage");
                // The finishing hit must have added to the score.
                Assert.True((uint)runner.Field(screen, "uiScore") > 0);
            }
            finally
            {
                SetPaid(false);
            }
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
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

        [Fact]
        public void TheUnlockBoxOpensAMarketplaceThatNeverUnlocks()
        {
            GameRunner runner = GameRunner.Start();
            var pad = runner.ToMain();
            runner.Press(pad, GameRunner.X);
            runner.WaitUntil(() => Guide.IsVisible, "the unlock box");
            runner.Press(pad, GameRunner.A);
            runner.WaitUntil(() => Guide.IsVisible && !runner.Game.Operations.Contains(Neon_Paddles.Game1.OperationType.MarketPlace), "the marketplace");
            runner.Press(pad, GameRunner.A);
            runner.WaitUntil(() => !Guide.IsVisible && runner.Game.Operations.Count == 0, "the marketplace to close");
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void TheTrialStagePickerStartsScoreModeAtStage43()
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
            Assert.Equal(42, runner.Game.MenuScreens["Config_Score Mode"].Options[0].OptionSelected);
        }

        [Fact]
        public void QuittingAPaidScoreMatchSavesThePlayerData()
        {
            GameRunner runner = GameRunner.Start();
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
                runner.Press(pad, GameRunner.B);
                runner.Press(pad, GameRunner.A);
                string file = Path.Combine(runner.Storage, "Neon Paddles", "playerdata.sav");
                runner.WaitUntil(() => File.Exists(file) && runner.Menu != null, "playerdata.sav and the menu");
            }
            finally
            {
                SetPaid(false);
            }
        }
    }
}

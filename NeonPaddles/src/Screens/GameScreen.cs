/*
 * Runs one match of a paddle game: LoadContent picks textures and the 3D background for the chosen
 * mode, and InitializeGameplay builds a stage from a StageConfig (sidebands, obstacles, wall,
 * paddles, ball). Update is a small state machine. Start waits for the serving side to press A,
 * Playing runs the physics in substeps and scores, Pause handles the pause and quit menus, and
 * ShowingPosters waits for fading posters and then the game-over options. During play the ball,
 * paddles and wall post Message objects into messageList, which Update reads once per frame for
 * sounds, sparks and score. Draw renders everything into game.RenderBuffer at fixed coordinates
 * and then stretches that buffer into drawingArea on the back buffer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Neon_Paddles.Gameplay;
using Neon_Paddles.Backgrounds;

using XmlContentShared;

namespace Neon_Paddles.Screens
{
    /// <summary>
    /// Drawable game component that owns every gameplay object of the current match; it expects the
    /// Game passed in to be a Game1.
    /// </summary>
    public class GameScreen : DrawableGameComponent
    {
        /// <summary>
        /// Alpha values for glow effects. AuraAlphaBase also scales the additive copy of the score
        /// digits drawn in Draw.
        /// </summary>
        public const int AuraAlphaBase = 159;
        public const int AuraAlphaHit = 255;
        public const int AuraAlphaDec = 4;
        /// <summary>
        /// Vertical range used whenever a ball is served or re-served; Random.Next excludes the
        /// upper bound, so Y falls in 370..709.
        /// </summary>
        const int BallRandomY1 = 370;
        const int BallRandomY2 = 710;
        /// <summary>
        /// The energy overlays of sidebands and the wall pulse between these bounds, stepping by
        /// SidebandAlphaIncValue each frame. Starting at 1, the alpha rises 5, 9, … 221, then the
        /// step flips and it falls back to 1, so it stays inside a byte.
        /// </summary>
        const int SidebandAlphaMin = 1;
        const int SidebandAlphaMax = 217;
        const int SidebandAlphaIncValue = 4;
        /// <summary>
        /// Score-mode points that award one extra life; the counter behind it restarts from zero,
        /// so any excess over 10000 is discarded.
        /// </summary>
        const int ScoreFor1Up = 10000;
        /// <summary>
        /// Base number of rebounds needed to advance a score-mode level. Slower stages add to it in
        /// Update.
        /// </summary>
        const int HitsForNextLevel = 20;
        /// <summary>
        /// Upper bound of each side's energy value. Full energy lights the side's aura in Draw, and
        /// the bar width is scaled against it.
        /// </summary>
        public const int EnergyFull = 600;

        /// <summary>
        /// Passed to each object's GetIterations. The largest result decides how many physics
        /// substeps a Playing frame runs.
        /// </summary>
        public const float IterationsFactor = 20.0f;

        /// <summary>
        /// Event posted by gameplay objects during a physics substep and read by Update after the
        /// substeps finish. The casts in Update show the payload each type carries.
        /// </summary>
        public class Message
        {
		    /// <summary>
		    /// Rebound carries the impact X as an int and is used for sound panning. ReboundBright
		    /// carries a Rectangle where a spark sprite appears. AddScore carries a bool that
		    /// doubles the points.
		    /// </summary>
		    public enum MessageType
		    {
			    Rebound,
                ReboundBright,
                AddScore
		    }
            /// <summary>
            /// Set only through the constructor, so a message cannot change after it is posted.
            /// </summary>
            internal MessageType Type { get; private set; }
            internal object Data { get; private set; }

            public Message(MessageType type, object data)
            {
                this.Type = type;
                this.Data = data;
            }
        }

        /// <summary>
        /// The ball counts as out once its X goes past these values, 40 px beyond each start
        /// position.
        /// </summary>
        enum BallLimits
        {
            Left = -80,
            Right = 1960
        }

        /// <summary>
        /// X positions where a served ball is placed, just off the left or right edge of the
        /// 1920-wide court.
        /// </summary>
        enum BallStartPosition
        {
            Left = -40,
            Right = 1920
        }

        /// <summary>
        /// Playing runs physics. Start waits for the serve button. Pause freezes everything except
        /// the pause menu. ShowingPosters lets paddles move while posters fade.
        /// </summary>
        enum State
        {
            Playing,
            Pause,
            Start,
            ShowingPosters
        }

        // The main game class.
        Game1 game;

        // The useful game elements.
        Rectangle drawingArea;

        /// <summary>
        /// Off-screen target that GenerateLevelTexture redraws for the level poster; it is created
        /// only in Score mode.
        /// </summary>
        RenderTarget2D renderLevelPoster;
        bool bLoaded;
        bool bGameOver;
        /// <summary>
        /// Starts at Start, but InitializeGameplay sets ShowingPosters at once, so the first thing
        /// shown is the serve or level poster.
        /// </summary>
        State state = State.Start;
        SpriteFont numbersfont, numbersLevel, numbersScore;
        Texture2D winsTex, loseTex, serveTex, energyBarTex, gameoverTex, levelTex, scoreTex, gameoveroptionsTex, extraLifeTex, congratulationsTex, you_entered_inTex, high_scores_tableTex;
        Texture2D arrowTex;
        Ball ball;

        // The game elements.
        List<Paddle> paddles = new List<Paddle>();
        List<Sideband> sidebands = new List<Sideband>();
        List<Collision> collisions = new List<Collision>();
        /// <summary>
        /// In Versus these are the left and right scores. In Score mode points[0] is the number of
        /// lives and points[1] is unused. In Practice points[0] only counts down and is never
        /// shown.
        /// </summary>
        int[] points = new int[2];
        /// <summary>
        /// Per-frame energy gain for each side, taken from the stage's EnergyChargeSpeeds.
        /// </summary>
        int[] energyInc = new int[2];
        /// <summary>
        /// One energy object per side. Both paddles of a side, and the wall for side 1, get the
        /// same instance at construction, so replacing these objects only matters before the
        /// paddles and the wall are rebuilt.
        /// </summary>
        Paddle.PaddleEnergy[] energy = new Paddle.PaddleEnergy[2];
        List<FadeSprite> fadesprites = new List<FadeSprite>();
        /// <summary>
        /// Sprites to drop are collected here during the foreach and removed afterwards, because a
        /// List cannot change while it is being enumerated.
        /// </summary>
        List<FadeSprite> fadespritesRemove = new List<FadeSprite>();
        List<Message> messageList = new List<Message>();

        /// <summary>
        /// Substep count of the current Playing frame, always at least 2.
        /// </summary>
        int iterations;

        /// <summary>
        /// Current pulse alpha of the sidebands and the wall, and its signed step, which flips at
        /// the bounds.
        /// </summary>
        int SidebandAlpha = SidebandAlphaMin;
        int SidebandAlphaInc = SidebandAlphaIncValue;

        int pointsWin;
        int hits;
        /// <summary>
        /// True when the left side serves. It decides where the ball is placed, which side's A
        /// starts play and where the Press A layout is drawn.
        /// </summary>
        bool bBeginLeft = true;

        /// <summary>
        /// Level the screen was created with. The Score-mode "restart from start" option returns to
        /// it.
        /// </summary>
        int initStage;

        /// <summary>
        /// Score-mode points gathered toward the next extra life.
        /// </summary>
        int score1up;
        /// <summary>
        /// Unsigned Score-mode score that saturates at UInt32.MaxValue instead of wrapping.
        /// </summary>
        UInt32 uiScore;

        /// <summary>
        /// Static copy of the base direction chosen for the current stage's ball angle.
        /// </summary>
        public static Vector2 BallAngle { get; set; }

        /// <summary>
        /// Posters in postersPassive hold the game in ShowingPosters until they are all finished.
        /// Posters in postersGame are drawn and updated during play without blocking it. Each list
        /// has a matching list for deferred removal.
        /// </summary>
        List<FaddingPoster> postersPassive = new List<FaddingPoster>();
        List<FaddingPoster> postersPassiveRemove = new List<FaddingPoster>();
        List<FaddingPoster> postersGame = new List<FaddingPoster>();
        List<FaddingPoster> postersGameRemove = new List<FaddingPoster>();

        /// <summary>
        /// Paddle whose Pause press or disconnected controller opened the pause menu. Only its
        /// input is read while paused.
        /// </summary>
        Paddle paddleController;
        /// <summary>
        /// Pause sub-state. 1 shows the pause menu and 2 shows the quit confirmation. 0 and below
        /// count the frames of the resume delay down to -120.
        /// </summary>
        int pauseCounter;

        /// <summary>
        /// Only present in Score and Practice. It replaces the right-hand paddles, and its presence
        /// also switches the out-of-field rules and forces a left serve.
        /// </summary>
        Wall wall;

        /// <summary>
        /// Reference to the game's shared 3D background, picked or reused in LoadContent.
        /// </summary>
        Background3D background;

        /// <summary>
        /// Captures the starting level before any level-up can change game.MatchConfig.Level.
        /// </summary>
        public GameScreen(Game game)
            : base(game)
        {
            // Cast without a check; a Game that is not a Game1 throws here.
            this.game = (Game1)game;
            this.initStage = this.game.MatchConfig.Level;
        }

        /// <summary>
        /// Resets the score state for a new match. It runs once through the framework and again
        /// from Update whenever the player restarts after game over.
        /// </summary>
        public override void Initialize()
        {
            game.MenuScreenLayout = null;

            // New energy objects replace the previous ones. InitializeGameplay must follow so that
            // the rebuilt paddles and wall capture these instances rather than the old ones.
            energy[0] = new Paddle.PaddleEnergy();
            energy[1] = new Paddle.PaddleEnergy();

            uiScore = 0;
            score1up = 0;

            // Win points
            pointsWin = game.MatchConfig.PointsToWin;

            // Score mode begins with 15 lives in points[0], and the score counters were cleared
            // above. Practice leaves points untouched.
            if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Score)
            {
                game.State = Game1.States.PlayingScoreMode;
                // Score mode starts with 15 lives in points[0].
                points[0] = 15;
            }
            else if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Versus)
            {
                points[0] = 0;
                points[1] = 0;
            }

            // Set up the drawingArea object
            drawingArea = game.Config.ComputeScreenSize(game.GraphicsDevice.PresentationParameters.BackBufferWidth, game.GraphicsDevice.PresentationParameters.BackBufferHeight);

            // On the first call bLoaded is still false and LoadContent builds the gameplay itself.
            // On a restart the content is already loaded, so the stage is rebuilt here.
            if (bLoaded == true)
            {
                InitializeGameplay(game.MatchConfig.Mode);
            }

            base.Initialize();
        }

        /// <summary>
        /// Loads the mode-specific text textures, each with the system language name appended to
        /// the asset name, then builds the stage. Any exception disables the component and queues a
        /// LoadingError operation instead of throwing.
        /// </summary>
        protected override void LoadContent()
        {
            try
            {
                // Fonts are shared objects owned by Game1; only textures are loaded here.
                numbersfont = game.NumbersFont;

                if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Versus)
                {
                    winsTex = game.Content.Load<Texture2D>("TextAssets/Wins_" + AuxFunc.GetSystemLanguageName());
                    loseTex = game.Content.Load<Texture2D>("TextAssets/Lose_" + AuxFunc.GetSystemLanguageName());
                    serveTex = game.Content.Load<Texture2D>("TextAssets/Serve_" + AuxFunc.GetSystemLanguageName());
                    gameoveroptionsTex = game.Content.Load<Texture2D>("TextAssets/GameOverOptionsVersus_" + AuxFunc.GetSystemLanguageName());
                }
                else if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Score)
                {
                    levelTex = game.Content.Load<Texture2D>("TextAssets/Level_" + AuxFunc.GetSystemLanguageName());
                    scoreTex = game.Content.Load<Texture2D>("TextAssets/Score_" + AuxFunc.GetSystemLanguageName());
                    gameoverTex = game.Content.Load<Texture2D>("TextAssets/Game Over_" + AuxFunc.GetSystemLanguageName());
                    extraLifeTex = game.Content.Load<Texture2D>("TextAssets/1Up_" + AuxFunc.GetSystemLanguageName());
                    gameoveroptionsTex = game.Content.Load<Texture2D>("TextAssets/GameOverOptionsScore_" + AuxFunc.GetSystemLanguageName());

                    numbersLevel = game.NumbersLevelFont;
                    numbersScore = game.NumbersScoreFont;

                    // Sized to hold the Level texture plus room for three digits measured in the
                    // level font, so numbers up to three digits fit to its right.
                    renderLevelPoster = new RenderTarget2D(game.GraphicsDevice, levelTex.Width + (int)numbersLevel.MeasureString("000").X, levelTex.Height, false, SurfaceFormat.Color, DepthFormat.None);

                    congratulationsTex = game.Content.Load<Texture2D>("TextAssets/Congratulations_" + AuxFunc.GetSystemLanguageName());
                    you_entered_inTex = game.Content.Load<Texture2D>("TextAssets/You entered in_" + AuxFunc.GetSystemLanguageName());
                    high_scores_tableTex = game.Content.Load<Texture2D>("TextAssets/high scores table_" + AuxFunc.GetSystemLanguageName());
                }
                else if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Practice)
                {
                    serveTex = game.Content.Load<Texture2D>("TextAssets/Serve_" + AuxFunc.GetSystemLanguageName());
                }

                energyBarTex = game.Content.Load<Texture2D>("Game/EnergyBar");
                arrowTex = game.Content.Load<Texture2D>("Menus/Arrow Up_lite");

                InitializeGameplay(game.MatchConfig.Mode);

                bLoaded = true;

                // The 3D background is rebuilt only when the configured scenario differs from the
                // current one, so consecutive matches on the same scenario reuse the existing
                // background.
                if (game.MatchConfig.Scenario != game.BackGround.Type)
                {
                    switch (game.MatchConfig.Scenario)
                    {
                        case Background3D.Background3DType.StarshipCorridor:
                            game.BackGround = new StarshipCorridor(game.Content, game.GraphicsDevice);
                            break;

                        case Background3D.Background3DType.TurboSphere:
                            game.BackGround = new Turbosphere(game.Content, game.GraphicsDevice);
                            break;

                        default:
                            game.BackGround = new Background3D();
                            break;
                    }
                }

                background = game.BackGround;
            }
            catch (Exception)
            {
                // Hides and freezes the screen so Update and Draw no longer run on half-loaded
                // content, and lets Game1 handle the error.
                Enabled = false;
                Visible = false;

                game.Operations.Add(Game1.OperationType.LoadingError);
            }

            // Outside the try, so the playlist is shuffled and started even when loading failed.
            game.Sound.MixPlaylistRandomly(Game1.RandomNumber);
            game.Sound.PlayPlaylist();

            // done...
            base.LoadContent();
        }

        /// <summary>
        /// Runs the frame by state. Playing does full physics and returns early. Start and
        /// ShowingPosters animate everything except the ball. Pause only reads the pausing player's
        /// input. The switch at the end handles the transitions of the non-Playing states.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Sound is serviced before the Guide check, so music keeps streaming while the Guide
            // overlay freezes the game.
            game.Sound.Update();

            // While the Guide overlay is open nothing moves and no input is read.
            if (Guide.IsVisible)
            {
                return;
            }

            // One frame of play: pick a substep count, run every object that many times, then
            // settle energy, effects, scoring, game over and messages.
            if (state == State.Playing)
            {
                background.Update();

                // Each object reports how many substeps it needs, and the largest value wins.
                // Example: if the paddles report 1, the sidebands 0 and the ball 3, the frame runs
                // 4 substeps.
                iterations = 0;
                foreach (var paddle in paddles)
                {
                    iterations = Math.Max(iterations, paddle.GetIterations(IterationsFactor));

                    // Pause on request or when the controller is disconnected
                    if (CheckNewInputState(paddle.PaddleInput.State.InputState, paddle.LastInputState, Input.InputState.Pause) ||
                        !GamePad.GetState(paddle.PlayerIndex).IsConnected)
                    {
                        // The guard keeps the first paddle that asks for a pause as the controller
                        // when several trigger in one frame. The state only changes here, and the
                        // rest of this frame still simulates; the freeze starts with the next
                        // Update.
                        if (state == State.Playing)
                        {
                            game.Sound.PlaySound("OptionOK");
                            paddleController = paddle;
                            pauseCounter = 1;
                            state = State.Pause;
                        }
                    }
                }

                foreach (var sideband in sidebands)
                {
                    iterations = Math.Max(iterations, sideband.GetIterations(IterationsFactor));
                }

                if (wall != null)
                {
                    iterations = Math.Max(iterations, wall.GetIterations(IterationsFactor));
                }

                iterations = Math.Max(iterations, ball.GetIterations(IterationsFactor));
                // One extra step beyond the largest request, with a floor of 2, so even a slow
                // frame is split into at least two substeps.
                iterations++;
                iterations = Math.Max(iterations, 2);

                // Each object receives the total substep count, so each call moves it by one share
                // of its per-frame motion. The order in every substep is paddles, sidebands, wall,
                // then the ball, which therefore collides against already-moved geometry.
                for (int iteration = 0; iteration < iterations; iteration++)
                {
                    foreach (var paddle in paddles)
                    {
                        paddle.Update(iterations);
                    }

                    foreach (var sideband in sidebands)
                    {
                        sideband.Update(iterations);
                    }

                    if (wall != null)
                    {
                        wall.Update(iterations);
                    }

                    // The ball tests itself against the sideband collisions, the paddles and the
                    // wall, and posts Rebound, ReboundBright and AddScore messages into
                    // messageList.
                    ball.Update(iterations, collisions, paddles, wall, messageList);

                    // A trail sprite is added per substep, so a frame with more substeps leaves a
                    // denser trail.
                    if (ball.Tail)
                    {
                        fadesprites.Add(new FadeSprite(game.Sprites[(int)Game1.SpritesIndex.Ball],
                            new Rectangle((int)ball.Position.X, (int)ball.Position.Y, ball.Size.X, ball.Size.Y), 191, 15, -16));
                    }
                }

                // update energy
                if (energy[0].Value < EnergyFull)
                {
                    // Adds the side's charge rate but never beyond EnergyFull. Example: value 590
                    // with rate 20 adds 10 and stops at 600.
                    energy[0].Value += Math.Min(energyInc[0], EnergyFull - energy[0].Value);
                }
                if (energy[1].Value < EnergyFull)
                {
                    energy[1].Value += Math.Min(energyInc[1], EnergyFull - energy[1].Value);
                }

                // update fade sprites
                foreach (var fadesprite in fadesprites)
                {
                    // A FadeSprite whose Update returns false is collected and removed after the
                    // loop.
                    if (!fadesprite.Update()) { fadespritesRemove.Add(fadesprite); }
                }
                foreach (var fadesprite in fadespritesRemove)
                {
                    fadesprites.Remove(fadesprite);
                }
                fadespritesRemove.Clear();

                // Game posters keep fading during play without blocking it.
                UpdatePosters(postersGame, postersGameRemove);

                // Ball out of the field
                if (wall == null)
                {
                    // Versus rules: a ball lost past the left edge scores for the right side and
                    // is re-served from the right. Its X direction is kept, so it travels back
                    // toward the side that lost the point.
                    if (ball.Position.X < (int)BallLimits.Left)
                    {
                        game.Sound.PlaySound("Point", -Sound.PanScale);
                        points[1]++;

                        // Random height in the serve band, and a coin flip that mirrors the
                        // vertical direction.
                        ball.Position = new Vector2((int)BallStartPosition.Right, Game1.RandomNumber.Next(BallRandomY1, BallRandomY2));
                        Vector2 vBall = ball.Direction;
                        if (Game1.RandomNumber.Next(2) < 1)
                        {
                            vBall.Y = -vBall.Y;
                        }
                        ball.Direction = vBall;
                        ball.Reset();
                    }
                    else if (ball.Position.X > (int)BallLimits.Right)
                    {
                        game.Sound.PlaySound("Point", Sound.PanScale);
                        points[0]++;

                        ball.Position = new Vector2((int)BallStartPosition.Left, Game1.RandomNumber.Next(BallRandomY1, BallRandomY2));
                        Vector2 vBall = ball.Direction;
                        if (Game1.RandomNumber.Next(2) < 1)
                        {
                            vBall.Y = -vBall.Y;
                        }
                        ball.Direction = vBall;
                        ball.Reset();
                    }
                }
                else if (ball.Position.X < (int)BallLimits.Left)
                {
                    game.Sound.PlaySound("Point", -Sound.PanScale);
                    // With a wall, a ball lost on the left costs a life in Score mode. It is
                    // re-served from the left with X forced positive so it heads toward the wall.
                    points[0]--;

                    // Re-serve from the left at a random height, flipping the vertical direction
                    // on a coin toss.
                    ball.Position = new Vector2((int)BallStartPosition.Left, Game1.RandomNumber.Next(BallRandomY1, BallRandomY2));
                    Vector2 vBall = ball.Direction;
                    if (Game1.RandomNumber.Next(2) < 1)
                    {
                        vBall.Y = -vBall.Y;
                    }
                    // Forces the re-served ball to travel right, away from the player's edge.
                    vBall.X = Math.Abs(vBall.X);
                    ball.Direction = vBall;
                    ball.Reset();
                }
                else if (ball.Position.X > (int)BallLimits.Right)
                {
                    // A ball escaping past the wall side only re-serves from the left, without
                    // changing any count.
                    ball.Position = new Vector2((int)BallStartPosition.Left, Game1.RandomNumber.Next(BallRandomY1, BallRandomY2));
                    Vector2 vBall = ball.Direction;
                    if (Game1.RandomNumber.Next(2) < 1)
                    {
                        vBall.Y = -vBall.Y;
                    }
                    vBall.X = Math.Abs(vBall.X);
                    ball.Direction = vBall;
                    ball.Reset();
                }

                // Game over
                if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Versus)
                {
                    // The counts rise by one per point, so the first to equal pointsWin ends the
                    // match.
                    if (points[0] == pointsWin || points[1] == pointsWin)
                    {
                        // The Wins poster goes on the leading side's quarter of the screen and the
                        // Lose poster on the other quarter. Only the Wins poster plays a sound
                        // cue.
                        postersPassive.Add(new FaddingPoster(new Vector2(points[0] > points[1] ? game.RenderBuffer.Width / 4 : game.RenderBuffer.Width - game.RenderBuffer.Width / 4, game.RenderBuffer.Height / 2),
                            2.0f, 1.0f, 0, AuraAlphaHit, 0, 30, 240, winsTex, game.Sound.GetCue("splash")));
                        postersPassive.Add(new FaddingPoster(new Vector2(points[1] > points[0] ? game.RenderBuffer.Width / 4 : game.RenderBuffer.Width - game.RenderBuffer.Width / 4, game.RenderBuffer.Height / 2),
                            2.0f, 1.0f, 0, AuraAlphaHit, 0, 30, 240, loseTex, null));

                        state = State.ShowingPosters;
                        bGameOver = true;
                    }
                }
                else if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Score && points[0] < 0)
                {
                    // Lives are clamped back to 0 before the game-over posters, so the display
                    // never shows a negative count.
                    points[0] = 0;
                    postersPassive.Add(new FaddingPoster(new Vector2(game.RenderBuffer.Width / 2, game.RenderBuffer.Height / 2),
                        3.0f, 1.0f, 0, AuraAlphaHit, 0, 60, 240, gameoverTex, game.Sound.GetCue("GameOver")));

                    state = State.ShowingPosters;
                    bGameOver = true;

                    // High scores are recorded only in the full version. Add returns the rank, and
                    // a rank inside the table queues three congratulation posters stacked around
                    // the screen centre.
                    if (Guide.IsTrialMode == false)
                    {
                        // High scores are recorded with the signed-in gamer's tag and the final
                        // score.
                        int position = game.HighScores.Add(game.PlayerData.Gamer.Gamertag, uiScore);

                        // Add's result is treated as a rank only when it lies inside the table;
                        // any other value shows no congratulation posters.
                        if (position >= 0 && position < game.HighScores.Count)
                        {
                            postersPassive.Add(new FaddingPoster(new Vector2(game.RenderBuffer.Width / 2, game.RenderBuffer.Height / 2 - congratulationsTex.Height - 20),
                                3.0f, 1.0f, 0, AuraAlphaHit, 300, 30, 300, congratulationsTex, game.Sound.GetCue("splash")));
                            postersPassive.Add(new FaddingPoster(new Vector2(game.RenderBuffer.Width / 2, game.RenderBuffer.Height / 2),
                                3.0f, 1.0f, 0, AuraAlphaHit, 330, 30, 270, you_entered_inTex, game.Sound.GetCue("splash")));
                            postersPassive.Add(new FaddingPoster(new Vector2(game.RenderBuffer.Width / 2, game.RenderBuffer.Height / 2 + high_scores_tableTex.Height + 20),
                                3.0f, 1.0f, 0, AuraAlphaHit, 360, 30, 240, high_scores_tableTex, game.Sound.GetCue("splash")));
                        }

                        // Saves the game configuration after the high-score table has changed.
                        game.Config.Save();
                    }

                    // The last score is stored in the player data and its save is queued, in trial
                    // mode as well.
                    game.PlayerData.HighScore = uiScore;
                    game.Operations.Add(Game1.OperationType.SavePlayerData);
                }

                // update alpha blending
                this.SidebandAlpha += this.SidebandAlphaInc;
                // Flips the pulse direction at either bound. The sequence is traced at the
                // SidebandAlpha constants.
                if (this.SidebandAlpha <= SidebandAlphaMin || this.SidebandAlpha > SidebandAlphaMax) this.SidebandAlphaInc = -this.SidebandAlphaInc;

                // process the gameplay messages
                bool bRebound = false;
                // Messages are handled only after all substeps, so a frame with many rebounds
                // plays one sound but still spawns every spark and counts every score.
                foreach (var message in messageList)
                {
                    switch (message.Type)
                    {
                        case Message.MessageType.Rebound:
                            // Plays a rebound sound for the first Rebound message of the frame
                            // only. The cue is one of eight "rebound" variants, or one of four
                            // "special" variants while the ball has a special move, panned by the
                            // impact X.
                            if (bRebound == false)
                            {
                                game.Sound.PlaySound((ball.SpecialMove == 0 ? "rebound" : "special") + (ball.SpecialMove == 0 ? Game1.RandomNumber.Next(8) : Game1.RandomNumber.Next(4)),
                                    Sound.ComputePan((int)message.Data, Game1.ScreenSizeWidth));
                            }
                            bRebound = true;
                            break;

                        case Message.MessageType.ReboundBright:
                            // Spark sprite at the impact rectangle the message carries.
                            fadesprites.Add(new FadeSprite(game.Sprites[(int)Game1.SpritesIndex.Bright], (Rectangle)message.Data, 191, 15, -16));
                            break;

                        case Message.MessageType.AddScore:
                            if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Score)
                            {
                                // The old score is kept so a wrapped unsigned addition can be
                                // detected below.
                                UInt32 lastScore = uiScore;
                                // The level multiplier is (Level + 1) × 10, doubled when the ball
                                // speed is over 36. The shifts apply to the whole product: one
                                // more doubling when the message's bool is true and one more
                                // unless the first paddle is Short. Example: Level 2, speed 40,
                                // bool true, normal paddle: 3 × 10 × 2 = 60, then 120, then 240.
                                int addScore = (game.MatchConfig.Level + 1) * 10 * (ball.Speed > 36 ? 2 : 1) << ((bool)message.Data ? 1 : 0) << (game.MatchConfig.PaddlesSize[0] == PaddleSizes.Short ? 0 : 1);

                                uiScore += (UInt32)addScore;
                                // An unsigned sum smaller than the previous value means it
                                // wrapped, so the score sticks at the maximum instead.
                                if (uiScore < lastScore)
                                {
                                    uiScore = UInt32.MaxValue;
                                }

                                // Extra-life progress uses the same points. Reaching ScoreFor1Up
                                // gives a life, plays the 1up sound and restarts the counter at 0.
                                score1up += addScore;
                                if (score1up >= ScoreFor1Up)
                                {
                                    game.Sound.PlaySound("1up");
                                    score1up = 0;
                                    points[0]++;

                                    // The position is the top-left corner (1010, 150) plus half
                                    // the texture size. That corner is where the right-hand
                                    // counter is drawn in Versus, and it is free when a wall
                                    // exists. Two posters with different timing values are queued
                                    // there.
                                    postersGame.Add(new FaddingPoster(new Vector2(1010 + extraLifeTex.Width / 2, 150 + extraLifeTex.Height / 2),
                                        1.0f, 1.0f, AuraAlphaHit, AuraAlphaHit, 0, 0, 120, extraLifeTex, null));
                                    postersGame.Add(new FaddingPoster(new Vector2(1010 + extraLifeTex.Width / 2, 150 + extraLifeTex.Height / 2),
                                        1.0f, 1.0f, AuraAlphaHit, 0, 120, 120, 0, extraLifeTex, null));
                                }

                                // Each scoring rebound counts toward the level-up threshold.
                                hits++;

                                int extraHits = 10;
                                // Slower stages need fewer extra hits: 30 hits by default, 25 for
                                // Medium and 20 for Slow.
                                if (game.StagesConfig[game.MatchConfig.Level].BallSpeed == BallSpeeds.Medium)
                                {
                                    extraHits = 5;
                                }
                                else if (game.StagesConfig[game.MatchConfig.Level].BallSpeed == BallSpeeds.Slow)
                                {
                                    extraHits = 0;
                                }

                                // The level advances only when the count exactly hits the
                                // threshold and a further stage exists. On the last stage the
                                // count just keeps growing. InitializeGameplay rebuilds the whole
                                // stage, resets hits and shows the level poster.
                                if (hits == HitsForNextLevel + extraHits && game.MatchConfig.Level < game.StagesConfig.Count - 1)
                                {
                                    game.MatchConfig.Level += 1;
                                    InitializeGameplay(game.MatchConfig.Mode);
                                }
                            }
                            break;
                    }
                }
                // Cleared every frame so that messages are never handled twice.
                messageList.Clear();

                // Playing returns here and skips the switch below, which only handles the other
                // states.
                base.Update(gameTime);
                return;
            }

            // Start and ShowingPosters keep the scene alive: paddles read input and move, and the
            // sidebands, the wall and the effects animate with a single substep. The ball is not
            // updated, so it waits at its serve position.
            if (state != State.Pause)
            {
                background.Update();

                foreach (var paddle in paddles)
                {
                    // Paddles refresh their input state here themselves, which keeps the A and
                    // Pause edge checks below working outside of play.
                    paddle.UpdateInputState();

                    paddle.Update(1);

                }

                foreach (var sideband in sidebands)
                {
                    sideband.Update(1);
                }

                if (wall != null)
                {
                    wall.Update(1);
                }


                // update alpha blending
                this.SidebandAlpha += this.SidebandAlphaInc;
                if (this.SidebandAlpha <= SidebandAlphaMin || this.SidebandAlpha > SidebandAlphaMax) this.SidebandAlphaInc = -this.SidebandAlphaInc;

                // update fade sprites
                foreach (var fadesprite in fadesprites)
                {
                    if (!fadesprite.Update()) { fadespritesRemove.Add(fadesprite); }
                }
                foreach (var fadesprite in fadespritesRemove)
                {
                    fadesprites.Remove(fadesprite);
                }
                fadespritesRemove.Clear();

                UpdatePosters(postersGame, postersGameRemove);
            }

            // Transitions for the non-Playing states. Playing never reaches this point.
            switch (state)
            {
                case State.Start:

                    foreach (var paddle in paddles)
                    {
                        if (CheckNewInputState(paddle.PaddleInput.State.InputState, paddle.LastInputState, Input.InputState.ButtonA))
                        {
                            // Only a paddle on the serving side can start play with A. Its first
                            // collision faces the court: Right for the left side, Left for the right.
                            if (bBeginLeft == true)
                            {
                                // The left side serves only from a paddle whose first collision is
                                // Right, and the right side only from one whose first collision is
                                // Left.
                                if (paddle.Collisions[0].Type == Collision.CollisionType.Right)
                                {
                                    state = State.Playing;
                                }
                            }
                            else
                            {
                                if (paddle.Collisions[0].Type == Collision.CollisionType.Left)
                                {
                                    state = State.Playing;
                                }
                            }
                        }
                    }
                    break;


                case State.Pause:
                    // A value of 0 or less means resume was chosen. It is decremented every frame,
                    // and at -120 play continues, so the ball-direction arrow shows for 120 frames
                    // before the ball moves.
                    if (pauseCounter <= 0)
                    {
                        pauseCounter--;
                    }

                    // After the countdown reaches -120 the game returns to Playing; the arrow
                    // drawn during the countdown gives the players a moment to get ready.
                    if (pauseCounter <= -120)
                    {
                        state = State.Playing;
                    }

                    // Input is ignored while the resume countdown runs.
                    if (pauseCounter <= 0)
                    {
                        break;
                    }

                    // Pause menu: Pause starts the resume countdown and B opens the quit
                    // confirmation. Only the paddle that paused is polled, and exceptions during
                    // input handling are swallowed.
                    if (pauseCounter == 1)
                    {
                        try
                        {
                            // Paddles are not updated while paused, so the controlling paddle's
                            // input must be refreshed here for the edge checks to see new presses.
                            paddleController.UpdateInputState();

                            if (CheckNewInputState(paddleController.PaddleInput.State.InputState, paddleController.LastInputState, Input.InputState.Pause))
                            {
                                // Back to the game
                                pauseCounter = 0;

                                game.Sound.PlaySound("OptionBack");
                            }

                            if (CheckNewInputState(paddleController.PaddleInput.State.InputState, paddleController.LastInputState, Input.InputState.ButtonB))
                            {
                                // Show the exit options
                                pauseCounter = 2;

                                game.Sound.PlaySound("OptionBack");
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (pauseCounter == 2)
                    {
                        try
                        {
                            paddleController.UpdateInputState();

                            if (CheckNewInputState(paddleController.PaddleInput.State.InputState, paddleController.LastInputState, Input.InputState.Pause))
                            {
                                // Back to the game
                                pauseCounter = 0;

                                game.Sound.PlaySound("OptionBack");
                            }

                            if (CheckNewInputState(paddleController.PaddleInput.State.InputState, paddleController.LastInputState, Input.InputState.ButtonB))
                            {
                                // Hide the exit options
                                pauseCounter = 1;

                                game.Sound.PlaySound("OptionOK");
                            }

                            // Quit confirmed. In Score mode the player data save is queued first,
                            // then a MenuScreen message is posted under the shared mutex that
                            // guards game.Messages.
                            if (CheckNewInputState(paddleController.PaddleInput.State.InputState, paddleController.LastInputState, Input.InputState.ButtonA))
                            {
                                // Add a message to go to the menu screen
                                game.Sound.PlaySound("OptionBack");

                                if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Score)
                                {
                                    game.Operations.Add(Game1.OperationType.SavePlayerData);
                                }

                                // Every write to game.Messages in this class takes
                                // Game1.mutexMessages first.
                                Game1.mutexMessages.WaitOne();
                                game.Messages.Add(new Game1.Message(Game1.Message.MessageType.MenuScreen, null));
                                Game1.mutexMessages.ReleaseMutex();
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }

                    break;

                // Passive posters block until every one has finished. Then the match either waits
                // for the serve or, after game over, offers the game-over options.
                case State.ShowingPosters:
                    UpdatePosters(postersPassive, postersPassiveRemove);

                    if (postersPassive.Count == 0)
                    {
                        // Without a game over, the next state is the serve wait.
                        if (bGameOver == false)
                        {
                            state = State.Start;
                        }
                        else
                        {
                            try
                            {
                                foreach (var paddle in paddles)
                                {
                                    if (CheckNewInputState(paddle.PaddleInput.State.InputState, paddle.LastInputState, Input.InputState.ButtonA))
                                    {
                                        // A restarts the match at the current level. Initialize
                                        // resets lives, score and energy and rebuilds the stage
                                        // through InitializeGameplay.
                                        bGameOver = false;
                                        Initialize();
                                        game.Sound.PlaySound("OptionOK");

                                        // Stops checking further paddles after a restart, so that
                                        // another paddle's press this frame is not handled against
                                        // the new match.
                                        break;
                                    }

                                    // B returns to the main menu. Unlike the restart options it
                                    // does not leave the loop, so later paddles are still checked
                                    // in this frame.
                                    if (CheckNewInputState(paddle.PaddleInput.State.InputState, paddle.LastInputState, Input.InputState.ButtonB))
                                    {
                                        game.Sound.PlaySound("OptionBack");

                                        Game1.mutexMessages.WaitOne();
                                        game.Messages.Add(new Game1.Message(Game1.Message.MessageType.MenuScreen, null));
                                        Game1.mutexMessages.ReleaseMutex();
                                    }

                                    if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Versus)
                                    {
                                        // Y in Versus opens the menu screen with "Config_Versus
                                        // Mode" as the message data.
                                        if (CheckNewInputState(paddle.PaddleInput.State.InputState, paddle.LastInputState, Input.InputState.ButtonY))
                                        {
                                            game.Sound.PlaySound("OptionBack");

                                            Game1.mutexMessages.WaitOne();
                                            game.Messages.Add(new Game1.Message(Game1.Message.MessageType.MenuScreen, "Config_Versus Mode"));
                                            Game1.mutexMessages.ReleaseMutex();
                                        }
                                    }
                                    else if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Score)
                                    {
                                        // X in Score mode restarts from the level the screen was
                                        // created with rather than the level reached.
                                        if (CheckNewInputState(paddle.PaddleInput.State.InputState, paddle.LastInputState, Input.InputState.ButtonX))
                                        {
                                            bGameOver = false;
                                            game.MatchConfig.Level = initStage;
                                            game.Sound.PlaySound("OptionOK");

                                            Initialize();

                                            break;
                                        }
                                        if (CheckNewInputState(paddle.PaddleInput.State.InputState, paddle.LastInputState, Input.InputState.ButtonY))
                                        {
                                            game.Sound.PlaySound("OptionBack");

                                            Game1.mutexMessages.WaitOne();
                                            game.Messages.Add(new Game1.Message(Game1.Message.MessageType.MenuScreen, "Config_Score Mode"));
                                            Game1.mutexMessages.ReleaseMutex();
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Draws in four passes: the 3D background and the opaque-looking sprites, then an additive
        /// glow pass, then menus and posters when not Playing, and finally the render buffer
        /// stretched onto the back buffer. All coordinates are in render-buffer space.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Everything is drawn at fixed court coordinates into the game's render buffer and
            // scaled only at the end.
            game.GraphicsDevice.SetRenderTarget(game.RenderBuffer);
            game.GraphicsDevice.Clear(Color.Black);

            // Depth testing and opaque blending are set for the 3D background, which draws before
            // any sprites.
            game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            game.GraphicsDevice.BlendState = BlendState.Opaque;
            // XNA 3.1's SpriteBatch left culling off; MonoGame's restores it, so it is set here.
            game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            game.GraphicsDevice.SamplerStates[0] = SamplerState.AnisotropicClamp;

            // Drawn first, so all sprites lie on top of it.
            background.Draw(game.GraphicsDevice);

            // Sprite pass with non-premultiplied alpha: game posters, score digits, energy bars,
            // sidebands, wall, paddles and ball, in that order.
            game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            foreach (var poster in postersGame)
            {
                poster.Draw(game.SpriteBatch);
            }

            // The left count is padded to two digits and capped at 99, so lives or scores of 100
            // or more still show two digits. Example: 7 is drawn as "07".
            if (game.MatchConfig.Mode != Game1.MatchConfiguration.GameMode.Practice)
            {
                // Draw score
                game.SpriteBatch.DrawString(numbersfont, (points[0] < 10 ? "0" : "") + Math.Min(points[0], 99).ToString(), new Vector2(560, 150), Color.LightBlue);
            }

            if (wall == null)
            {
                // The right count is drawn only without a wall, that is in Versus, and is padded
                // but not capped.
                game.SpriteBatch.DrawString(numbersfont, (points[1] < 10 ? "0" : "") + points[1].ToString(), new Vector2(1010, 150), Color.LightSalmon);
            }

            if (game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Score)
            {
                // Score label at y 700 and the number at y 800, both right-aligned to 80 px left
                // of the screen centre.
                game.SpriteBatch.Draw(scoreTex, new Vector2(game.RenderBuffer.Width / 2 - scoreTex.Width - 80, 700), Color.White);

                // The score string is measured so its right edge sits 80 px left of the centre
                // whatever its length.
                game.SpriteBatch.DrawString(numbersScore, uiScore.ToString(), new Vector2(game.RenderBuffer.Width / 2 - numbersScore.MeasureString(uiScore.ToString()).X - 80, 800), Color.White);
            }


            // The bar width is the energy percentage truncated to an integer and then doubled, so
            // it runs from 0 to 200 px. Example: 300 of 600 gives 50, so 100 px.
            game.SpriteBatch.Draw(energyBarTex, new Rectangle(635, 400, (int)((float)energy[0].Value / EnergyFull * 100) * 2, 40), Color.Blue);
            game.SpriteBatch.Draw(energyBarTex, new Rectangle(1085, 400, (int)((float)energy[1].Value / EnergyFull * 100) * 2, 40), Color.Red);

            foreach (var sideband in sidebands)
            {
                sideband.Draw(game.SpriteBatch);
            }

            if (wall != null)
            {
                wall.Draw(game.SpriteBatch);
            }

            foreach (var paddle in paddles)
            {
                paddle.Draw(game.SpriteBatch);
            }

            ball.Draw(game.SpriteBatch);

            game.SpriteBatch.End();



            // Additive pass for glow: a faint copy of the score digits, full-energy auras, pulsing
            // energy overlays, fade sprites and the paddle and ball auras.
            game.SpriteBatch.Begin(SpriteSortMode.Deferred, Game1.AdditiveBlend);

            // The glow copy's alpha is 159 × 0.567 truncated to a byte, which is 90.
            if (game.MatchConfig.Mode != Game1.MatchConfiguration.GameMode.Practice)
            {
                // Draw score
                game.SpriteBatch.DrawString(numbersfont, (points[0] < 10 ? "0" : "") + Math.Min(points[0], 99).ToString(), new Vector2(560, 150), new Color(Color.LightBlue, (byte)(AuraAlphaBase * 0.567f)));
            }

            if (wall == null)
            {
                game.SpriteBatch.DrawString(numbersfont, (points[1] < 10 ? "0" : "") + points[1].ToString(), new Vector2(1010, 150), new Color(Color.LightSalmon, (byte)(AuraAlphaBase * 0.567f)));
            }

            // The side aura appears only while its energy is exactly full.
            if (energy[0].Value == EnergyFull)
            {
                game.SpriteBatch.Draw(game.Sprites[(int)Game1.SpritesIndex.PaddleAuraBlue], new Rectangle(485, 380, 500, 80), Color.White);
            }

            if (energy[1].Value == EnergyFull)
            {
                game.SpriteBatch.Draw(game.Sprites[(int)Game1.SpritesIndex.PaddleAuraRed], new Rectangle(935, 380, 500, 80), Color.White);
            }

            foreach (var sideband in sidebands)
            {
                // Sidebands and the wall receive the shared pulse alpha, so all energy overlays
                // pulse together.
                sideband.DrawEnergy(game.SpriteBatch, (byte)SidebandAlpha);
            }

            if (wall != null)
            {
                wall.DrawEnergy(game.SpriteBatch, (byte)SidebandAlpha);
            }

            // Trail and spark sprites sit in this additive pass so they brighten what lies below.
            foreach (var fadesprite in fadesprites)
            {
                fadesprite.Draw(game.SpriteBatch);
            }

            foreach (var paddle in paddles)
            {
                paddle.DrawAura(game.SpriteBatch);
            }
            ball.DrawAura(game.SpriteBatch);

            game.SpriteBatch.End();

            // Menus and passive posters are drawn only outside of play.
            if (state != State.Playing)
            {
                game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                // The game-over options appear only after the last game-over poster has faded.
                if (bGameOver == true && postersPassive.Count == 0)
                {
                    game.SpriteBatch.Draw(gameoveroptionsTex, new Vector2(game.RenderBuffer.Width / 2 - gameoveroptionsTex.Width / 2, game.RenderBuffer.Height / 2 - gameoveroptionsTex.Height / 2), Color.White);
                }

                if (state == State.Start)
                {
                    // Press A sits left of centre with its right edge at the centre when the left
                    // side serves, and starts at x 960 for the right side.
                    game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.PressAToBegin], new Vector2(bBeginLeft == true ? game.RenderBuffer.Width / 2 - game.Layouts[(int)Game1.LayoutsIndex.PressAToBegin].Width : 960, game.RenderBuffer.Height / 2 - game.Layouts[(int)Game1.LayoutsIndex.PressAToBegin].Height / 2), Color.White);
                }

                if (state == State.Pause)
                {
                    // Pause menu centred, with the pausing controller's label stacked directly
                    // above it.
                    if (pauseCounter == 1)
                    {
                        game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.Pause], new Vector2(game.RenderBuffer.Width / 2 - game.Layouts[(int)Game1.LayoutsIndex.Pause].Width / 2, game.RenderBuffer.Height / 2 - game.Layouts[(int)Game1.LayoutsIndex.Pause].Height / 2), Color.White);
                        // Layouts index XboxGuide1 + controller number selects the per-player label
                        // drawn above the pause menu.
                        game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.XboxGuide1 + AuxFunc.PlayerIndexToNum(paddleController.PlayerIndex)],
                            new Vector2(game.RenderBuffer.Width / 2 - game.Layouts[(int)Game1.LayoutsIndex.XboxGuide1 + AuxFunc.PlayerIndexToNum(paddleController.PlayerIndex)].Width / 2, game.RenderBuffer.Height / 2 - game.Layouts[(int)Game1.LayoutsIndex.Pause].Height / 2 - game.Layouts[(int)Game1.LayoutsIndex.XboxGuide1 + AuxFunc.PlayerIndexToNum(paddleController.PlayerIndex)].Height), Color.White);
                    }
                    else if (pauseCounter == 2)
                    {
                        // For the quit confirmation the Pause layout moves up so its bottom meets
                        // the centre, the label stays above it, and QuitSure starts at the centre.
                        game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.Pause], new Vector2(game.RenderBuffer.Width / 2 - game.Layouts[(int)Game1.LayoutsIndex.Pause].Width / 2, game.RenderBuffer.Height / 2 - game.Layouts[(int)Game1.LayoutsIndex.Pause].Height), Color.White);
                        game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.XboxGuide1 + AuxFunc.PlayerIndexToNum(paddleController.PlayerIndex)],
                            new Vector2(game.RenderBuffer.Width / 2 - game.Layouts[(int)Game1.LayoutsIndex.XboxGuide1 + AuxFunc.PlayerIndexToNum(paddleController.PlayerIndex)].Width / 2, game.RenderBuffer.Height / 2 - game.Layouts[(int)Game1.LayoutsIndex.Pause].Height -
                                game.Layouts[(int)Game1.LayoutsIndex.XboxGuide1 + AuxFunc.PlayerIndexToNum(paddleController.PlayerIndex)].Height), Color.White);
                        game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.QuitSure], new Vector2(game.RenderBuffer.Width / 2 - game.Layouts[(int)Game1.LayoutsIndex.QuitSure].Width / 2, game.RenderBuffer.Height / 2), Color.White);
                    }
                    else
                    {
                        // During the resume countdown an arrow is drawn from the ball's centre.
                        // Its origin is the texture's bottom centre, and the rotation adds a
                        // quarter turn to the direction angle. Example: a ball heading straight
                        // right has angle 0 and is drawn with a π/2 rotation.
                        game.SpriteBatch.Draw(arrowTex, new Vector2(ball.Position.X + (ball.Size.X / 2), ball.Position.Y + (ball.Size.Y / 2)), null, Color.White, ComputeRadiansFromVector(ball.Direction) + (float)(Math.PI / 2), new Vector2(arrowTex.Width / 2, arrowTex.Height), 1.0f, SpriteEffects.None, 0);
                    }
                }

                foreach (var poster in postersPassive)
                {
                    poster.Draw(game.SpriteBatch);
                }

                game.SpriteBatch.End();
            }

            // Switches back to the back buffer and clears it, so bars outside drawingArea stay
            // black.
            game.GraphicsDevice.SetRenderTarget(null);
            game.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1f, 0);

            game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // The whole frame is scaled into drawingArea, which Initialize computed from the
            // back-buffer size.
            game.SpriteBatch.Draw(game.RenderBuffer, drawingArea, Color.White);
            game.SpriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// True only on the frame when inputFlag's bit is set in currentState and clear in
        /// lastState, that is on a new press rather than while the button is held.
        /// </summary>
        bool CheckNewInputState(uint currentState, uint lastState, Input.InputState inputFlag)
        {
            bool isNewPress = false;

            if ((currentState & (uint)inputFlag) != 0)
            {
                if ((lastState & (uint)inputFlag) == 0)
                {
                    isNewPress = true;
                }
            }

            return isNewPress;
        }

        /// <summary>
        /// Returns the direction's angle in radians in [0, 2π), in screen coordinates where
        /// positive Y points down. A zero vector returns 0.
        /// </summary>
        float ComputeRadiansFromVector(Vector2 vector)
        {
            // atan gives (-π/2, π/2) for positive X. Negative results are lifted by 2π. Example:
            // (1, -1) gives -π/4 + 2π = 7π/4.
            if (vector.X > 0)
            {
                if (vector.Y >= 0)
                {
                    return (float)Math.Atan(vector.Y / vector.X);
                }
                else
                {
                    return (float)Math.Atan(vector.Y / vector.X) + (float)(2 * Math.PI);
                }
            }
            else if (vector.X == 0)
            {
                // Vertical vectors are handled apart because Y/X would divide by zero.
                if (vector.Y > 0)
                {
                    return (float)(Math.PI / 2);
                }
                else if (vector.Y == 0)
                {
                    return 0.0f;
                }
                else
                {
                    return (float)(3 * Math.PI / 2);
                }
            }
            else
            {
                // For negative X, adding π moves atan's result into the left half. Example: (-1,
                // 1) gives -π/4 + π = 3π/4.
                return (float)Math.Atan(vector.Y / vector.X) + (float)Math.PI;
            }
        }

        /// <summary>
        /// Rebuilds the player paddles. Ids 0 and 1 are the left side and share energy[0]. Ids 2
        /// and 3 are the right side, share energy[1] and exist only in Versus. paddleCounts[s]
        /// greater than 1 adds the second paddle of side s.
        /// </summary>
        void InitializePaddles(Game1.MatchConfiguration.GameMode mode, int[] paddleCounts, PaddleSizes[] sizes, PlayerIndex[] playerIndexes, bool[] leftSticks)
        {
            // Clearing the list also drops any central automatic paddle, which SetStageConfig adds
            // again afterwards.
            paddles.Clear();

            // One stick choice per paddle id 0..3.
            bool[] useLeftStick = new bool[4];

            // When a side has two paddles but fewer than two players, one controller drives both:
            // the first paddle gets true and the second false. Otherwise each paddle uses its
            // player's setting.
            if (game.LeftPlayers.Count < 2 && paddleCounts[0] > 1)
            {
                useLeftStick[0] = true;
                useLeftStick[1] = false;
            }
            else
            {
                useLeftStick[0] = leftSticks[0];
                useLeftStick[1] = leftSticks[1];
            }
            if (game.RightPlayers.Count < 2 && paddleCounts[1] > 1)
            {
                useLeftStick[2] = true;
                useLeftStick[3] = false;
            }
            else
            {
                useLeftStick[2] = leftSticks[2];
                useLeftStick[3] = leftSticks[3];
            }

            // The first left paddle always exists. Its sprite follows the size setting, and it
            // shares energy[0] with the second left paddle.
            paddles.Add(new Paddle(game.Sprites[sizes[0] == PaddleSizes.Short ? (int)Game1.SpritesIndex.PaddleBlueShort : (int)Game1.SpritesIndex.PaddleBlue],
                game.Sprites[(int)Game1.SpritesIndex.PaddleAuraBlue], playerIndexes[0], useLeftStick[0], 0, energy[0]));

            if (paddleCounts[0] > 1)
            {
                paddles.Add(new Paddle(game.Sprites[sizes[1] == PaddleSizes.Short ? (int)Game1.SpritesIndex.PaddleBlueShort : (int)Game1.SpritesIndex.PaddleBlue],
                    game.Sprites[(int)Game1.SpritesIndex.PaddleAuraBlue], playerIndexes[1], useLeftStick[1], 1, energy[0]));
            }

            if (mode == Game1.MatchConfiguration.GameMode.Versus)
            {
                if (paddleCounts[1] > 1)
                {
                    paddles.Add(new Paddle(game.Sprites[sizes[2] == PaddleSizes.Short ? (int)Game1.SpritesIndex.PaddleRedShort : (int)Game1.SpritesIndex.PaddleRed],
                        game.Sprites[(int)Game1.SpritesIndex.PaddleAuraRed], playerIndexes[2], useLeftStick[2], 2, energy[1]));
                }
                // The outer right paddle, id 3, always exists in Versus; id 2 is added only for a
                // second right paddle.
                paddles.Add(new Paddle(game.Sprites[sizes[3] == PaddleSizes.Short ? (int)Game1.SpritesIndex.PaddleRedShort : (int)Game1.SpritesIndex.PaddleRed],
                    game.Sprites[(int)Game1.SpritesIndex.PaddleAuraRed], playerIndexes[3], useLeftStick[3], 3, energy[1]));
            }
         }

        /// <summary>
        /// Chooses the serving side from the setting, Random being a coin flip, and empties both
        /// energy values.
        /// </summary>
        void InitializeMatch(ServeType serve)
        {
            if (serve == ServeType.Random)
            {
                if (Game1.RandomNumber.Next(2) == 0)
                {
                    bBeginLeft = true;
                }
                else
                {
                    bBeginLeft = false;
                }
            }
            else if (serve == ServeType.Left)
            {
                bBeginLeft = true;
            }
            else
            {
                bBeginLeft = false;
            }

            // With a wall the left side always serves, since no right paddle exists.
            if (wall != null) bBeginLeft = true;

            energy[0].Value = 0;
            energy[1].Value = 0;
        }

        /// <summary>
        /// Default ball with medium angle and medium speed.
        /// </summary>
        void InitializeBall()
        {
            InitializeBall(BallAngleType.Medium, BallSpeeds.Medium);
        }
        /// <summary>
        /// Creates a new ball from the BallAngles entry for the angle, mirrors the angle vertically
        /// at random, points it toward the receiving side, and places it at the serving side's
        /// start position.
        /// </summary>
        void InitializeBall(BallAngleType angle, BallSpeeds speed)
        {
            // The angle enum is used as an index into Ball.BallAngles, and the result is also kept
            // in the static BallAngle.
            BallAngle = Ball.BallAngles[(int)angle];
            ball = new Ball(game.Sprites[(int)Game1.SpritesIndex.Ball], game.Sprites[(int)Game1.SpritesIndex.BallAura]);
            ball.Direction = BallAngle;
            Vector2 vBall = ball.Direction;

            if (Game1.RandomNumber.Next(2) < 1)
            {
                vBall.Y = -vBall.Y;
            }

            // A right serve flips X so the ball travels left.
            if (bBeginLeft == false)
            {
                vBall.X = -vBall.X;
            }

            ball.Direction = vBall;

            ball.Position = new Vector2(bBeginLeft == true ? (int)BallStartPosition.Left : (int)BallStartPosition.Right, Game1.RandomNumber.Next(BallRandomY1,BallRandomY2));

            // The speed enum's numeric value is the ball speed itself.
            ball.Speed = (int)speed;
            ball.Reset();
        }

        /// <summary>
        /// Replaces any existing automatic paddle with a new one of the given type.
        /// </summary>
        void SetCenterPaddle(PaddleAutoType type)
        {
            RemoveCenterPaddle();
            paddles.Add(new PaddleAuto(game.Sprites[(int)Game1.SpritesIndex.PaddleGreen], game.Sprites[(int)Game1.SpritesIndex.PaddleAuraGreen], type));
        }

        /// <summary>
        /// Removes the first paddle whose exact runtime type is PaddleAuto and returns it, or
        /// returns null when none is found. Subclasses of PaddleAuto do not match.
        /// </summary>
        PaddleAuto RemoveCenterPaddle()
        {
            Paddle paddle = null;
            for (int id = 0; id < paddles.Count; id++)
            {
                paddle = paddles[id];
                // The loop ends right after the removal, so the list is not used after it changes.
                if (paddle.GetType() == typeof(PaddleAuto))
                {
                    paddles.Remove(paddle);
                    break;
                }
                paddle = null;
            }

            return (PaddleAuto)paddle;
        }

        /// <summary>
        /// Builds a stage from config in this order: wall, the top and bottom sidebands, optional
        /// centre obstacles and goalposts, paddles, the central automatic paddle, the collision
        /// list, energy rates, serve and ball. The ball and serve come last because InitializeMatch
        /// reads the wall, and the collision list needs every sideband.
        /// </summary>
        void SetStageConfig(Game1.MatchConfiguration.GameMode mode, StageConfig config)
        {
            // The previous stage's wall is always dropped first; only Score and Practice get a new
            // one.
            wall = null;

            if (mode == Game1.MatchConfiguration.GameMode.Score ||
                mode == Game1.MatchConfiguration.GameMode.Practice)
			{
                // The wall is 80 px wide and full height, with its left edge at 1840. It
                // oscillates between 1840 and 1390 and charges from energy[1].
                wall = new Wall(config.WallType, game.Sprites[(int)Game1.SpritesIndex.Wall], game.Sprites[(int)Game1.SpritesIndex.WallEnergy],
                    new Rectangle((int)(BallStartPosition.Right - 80), 0, 80, Game1.ScreenSizeHeight), energy[1]);
                wall.MoveFrom = wall.Area.X;
	            wall.MoveTo = wall.Area.X - 450;
                wall.Speed = (int)config.WallSpeed;
                wall.MovePeriod = config.WallPeriod;
                wall.MoveProbability = config.WallProbability;
			}

            // Sidebands are rebuilt from scratch. Index 0 is the top band and index 1 the bottom
            // band, which the add-ons below follow.
            sidebands.Clear();

            // Top sideband
            sidebands.Add(new Sideband(config.SidebandTypes[0],
                game.Sprites[(int)Game1.SpritesIndex.Sideband], game.Sprites[(int)Game1.SpritesIndex.SidebandEnergy],
                new Rectangle(0, 0, Game1.ScreenSizeWidth, 80), false));
            // The top band's single collision faces down toward the court. SetCollisions is called
            // after the collisions are added.
            sidebands[0].Collisions.Add(new Collision(Collision.CollisionType.Down, sidebands[0].Area, Point.Zero));
            sidebands[0].SetCollisions();
            sidebands[0].MoveFrom = sidebands[0].Area.Y;
            // The top band moves from y 0 down toward 250, and the bottom band from 1000 up toward
            // 750, which is why its speed is negated.
            sidebands[0].MoveTo = 250;
            sidebands[0].Speed = (int)config.SidebandSpeeds[0];
            sidebands[0].MovePeriod = config.SidebandMovePeriods[0];
            sidebands[0].MoveProbability = config.SidebandMoveProbabilities[0];

            // Bottom sideband
            sidebands.Add(new Sideband(config.SidebandTypes[1],
                game.Sprites[(int)Game1.SpritesIndex.Sideband], game.Sprites[(int)Game1.SpritesIndex.SidebandEnergy],
                new Rectangle(0, 1000, Game1.ScreenSizeWidth, 80), true));
            sidebands[1].Collisions.Add(new Collision(Collision.CollisionType.Up, sidebands[1].Area, Point.Zero));
            sidebands[1].SetCollisions();
            sidebands[1].MoveFrom = sidebands[1].Area.Y;
            sidebands[1].MoveTo = 750;
            // The speed is negated so the bottom band moves upward.
            sidebands[1].Speed = -(int)config.SidebandSpeeds[1];
            sidebands[1].MovePeriod = config.SidebandMovePeriods[1];
            sidebands[1].MoveProbability = config.SidebandMoveProbabilities[1];

            // Central obstacle
            if ((config.Obstacles & UpDownType.Up) != 0)
            {
                // Upper centre obstacle, 80 × 160, centred horizontally and hanging below the top
                // band, which it follows. It can be hit from below and from both sides.
                sidebands.Add(new Sideband(SidebandType.Follow,
                    game.Sprites[(int)Game1.SpritesIndex.SidebandAddon], game.Sprites[(int)Game1.SpritesIndex.SidebandAddonEnergy], new Rectangle(game.RenderBuffer.Width / 2 - 40, 80, 80, 160), false));
                // The collision strips are Ball.CollisionSize (20) px thick and are offset to the
                // obstacle's faces that the ball can reach.
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Down,
                    new Rectangle(0, 0, sidebands[sidebands.Count - 1].Area.Width, Ball.CollisionSize), new Point(0, sidebands[sidebands.Count - 1].Area.Height - Ball.CollisionSize)));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Right,
                    new Rectangle(0, 0, Ball.CollisionSize, sidebands[sidebands.Count - 1].Area.Height), new Point(sidebands[sidebands.Count - 1].Area.Width - Ball.CollisionSize, 0)));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Left,
                    new Rectangle(0, 0, Ball.CollisionSize, sidebands[sidebands.Count - 1].Area.Height), new Point(0, 0)));
                sidebands[sidebands.Count - 1].SetCollisions();
                sidebands[sidebands.Count - 1].Follow = sidebands[0];
            }
            if ((config.Obstacles & UpDownType.Down) != 0)
            {
                // Lower centre obstacle, mirrored: its top face and both sides collide, and it
                // follows the bottom band.
                sidebands.Add(new Sideband(SidebandType.Follow,
                    game.Sprites[(int)Game1.SpritesIndex.SidebandAddon], game.Sprites[(int)Game1.SpritesIndex.SidebandAddonEnergy], new Rectangle(game.RenderBuffer.Width / 2 - 40, 840, 80, 160), true));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Up,
                    new Rectangle(0, 0, sidebands[sidebands.Count - 1].Area.Width, Ball.CollisionSize), new Point(0, 0)));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Right,
                    new Rectangle(0, 0, Ball.CollisionSize, sidebands[sidebands.Count - 1].Area.Height), new Point(sidebands[sidebands.Count - 1].Area.Width - Ball.CollisionSize, 0)));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Left,
                    new Rectangle(0, 0, Ball.CollisionSize, sidebands[sidebands.Count - 1].Area.Height), new Point(0, 0)));
                sidebands[sidebands.Count - 1].SetCollisions();
                sidebands[sidebands.Count - 1].Follow = sidebands[1];
            }

            // Left goalposts
            if ((config.GoalPosts & SidesType.Left) != 0)
            {
                // Left goalposts at x 0 (the left start position plus 40), one on each band. Only
                // their bottom or top face and their court-facing right side collide.
                sidebands.Add(new Sideband(SidebandType.Follow,
                    game.Sprites[(int)Game1.SpritesIndex.SidebandAddon], game.Sprites[(int)Game1.SpritesIndex.SidebandAddonEnergy], new Rectangle((int)(BallStartPosition.Left + 40), 80, 80, 160), false));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Down,
                    new Rectangle(0, 0, sidebands[sidebands.Count - 1].Area.Width, Ball.CollisionSize), new Point(0, sidebands[sidebands.Count - 1].Area.Height - Ball.CollisionSize)));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Right,
                    new Rectangle(0, 0, Ball.CollisionSize, sidebands[sidebands.Count - 1].Area.Height), new Point(sidebands[sidebands.Count - 1].Area.Width - Ball.CollisionSize, 0)));
                sidebands[sidebands.Count - 1].SetCollisions();
                // Each left goalpost follows the band it hangs from, top or bottom.
                sidebands[sidebands.Count - 1].Follow = sidebands[0];
                sidebands.Add(new Sideband(SidebandType.Follow,
                    game.Sprites[(int)Game1.SpritesIndex.SidebandAddon], game.Sprites[(int)Game1.SpritesIndex.SidebandAddonEnergy], new Rectangle((int)(BallStartPosition.Left + 40), 840, 80, 160), true));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Up,
                    new Rectangle(0, 0, sidebands[sidebands.Count - 1].Area.Width, Ball.CollisionSize), new Point(0, 0)));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Right,
                    new Rectangle(0, 0, Ball.CollisionSize, sidebands[sidebands.Count - 1].Area.Height), new Point(sidebands[sidebands.Count - 1].Area.Width - Ball.CollisionSize, 0)));
                sidebands[sidebands.Count - 1].SetCollisions();
                sidebands[sidebands.Count - 1].Follow = sidebands[1];
            }

            // Right goalposts
			if ((config.GoalPosts & SidesType.Right) != 0 && game.MatchConfig.Mode == Game1.MatchConfiguration.GameMode.Versus)
			{
                // Right goalposts at x 1840, added only in Versus, where no wall occupies that
                // edge. Their court-facing side is Left.
                sidebands.Add(new Sideband(SidebandType.Follow,
                    game.Sprites[(int)Game1.SpritesIndex.SidebandAddon], game.Sprites[(int)Game1.SpritesIndex.SidebandAddonEnergy], new Rectangle((int)(BallStartPosition.Right - 80), 80, 80, 160), false));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Down,
                    new Rectangle(0, 0, sidebands[sidebands.Count - 1].Area.Width, Ball.CollisionSize), new Point(0, sidebands[sidebands.Count - 1].Area.Height - Ball.CollisionSize)));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Left,
                    new Rectangle(0, 0, Ball.CollisionSize, sidebands[sidebands.Count - 1].Area.Height), new Point(0, 0)));
                sidebands[sidebands.Count - 1].SetCollisions();
                sidebands[sidebands.Count - 1].Follow = sidebands[0];
                sidebands.Add(new Sideband(SidebandType.Follow,
                    game.Sprites[(int)Game1.SpritesIndex.SidebandAddon], game.Sprites[(int)Game1.SpritesIndex.SidebandAddonEnergy], new Rectangle((int)(BallStartPosition.Right - 80), 840, 80, 160), true));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Up,
                    new Rectangle(0, 0, sidebands[sidebands.Count - 1].Area.Width, Ball.CollisionSize), new Point(0, 0)));
                sidebands[sidebands.Count - 1].Collisions.Add(new Collision(Collision.CollisionType.Left,
                    new Rectangle(0, 0, Ball.CollisionSize, sidebands[sidebands.Count - 1].Area.Height), new Point(0, 0)));
                sidebands[sidebands.Count - 1].SetCollisions();
                sidebands[sidebands.Count - 1].Follow = sidebands[1];
			}

            // In Score and Practice the right side has zero paddles. In Versus the configured
            // arrays are used directly.
            int[] paddleCounts = new int[2];
            PaddleSizes[] sizes = new PaddleSizes[4];


            if (mode == Game1.MatchConfiguration.GameMode.Versus)
            {
                paddleCounts = game.MatchConfig.PaddlesNumber;
                sizes = game.MatchConfig.PaddlesSize;
            }
            else if (mode == Game1.MatchConfiguration.GameMode.Score)
            {
                // Only the left side's paddle count is taken from the configuration; the right
                // side has none.
                sizes = game.MatchConfig.PaddlesSize;
                paddleCounts[0] = game.MatchConfig.PaddlesNumber[0];
                paddleCounts[1] = 0;
            }
            else if (mode == Game1.MatchConfiguration.GameMode.Practice)
            {
                sizes = game.MatchConfig.PaddlesSize;
                paddleCounts[0] = game.MatchConfig.PaddlesNumber[0];
                paddleCounts[1] = 0;
            }

            bool[] leftSticks = new bool[4];

            // Stick settings come from each player's entry in MatchConfig.LeftSticks. Slot 3
            // belongs to the first right player and slot 2 to the second, matching paddle ids 3
            // and 2.
            if (game.LeftPlayers.Count > 0)
            {
                leftSticks[0] = game.MatchConfig.LeftSticks[AuxFunc.PlayerIndexToNum(game.LeftPlayers[0])];
            }
            if (game.LeftPlayers.Count > 1)
            {
                leftSticks[1] = game.MatchConfig.LeftSticks[AuxFunc.PlayerIndexToNum(game.LeftPlayers[1])];
            }
            if (game.RightPlayers.Count > 1)
            {
                // The second right player feeds slot 2, the inner right paddle.
                leftSticks[2] = game.MatchConfig.LeftSticks[AuxFunc.PlayerIndexToNum(game.RightPlayers[1])];
            }
            if (game.RightPlayers.Count > 0)
            {
                leftSticks[3] = game.MatchConfig.LeftSticks[AuxFunc.PlayerIndexToNum(game.RightPlayers[0])];
            }

            // The controller assignment for all four paddle ids comes straight from
            // MatchConfig.PaddlesController.
            InitializePaddles(game.MatchConfig.Mode, paddleCounts, sizes,
                game.MatchConfig.PaddlesController, leftSticks);

            foreach (var paddle in paddles)
            {
                // Adds A to each paddle's last input state. Since CheckNewInputState fires only
                // when the flag was clear in the last state, an A held while the stage is built
                // does not count as a serve press.
                paddle.AddLastInputState(Input.InputState.ButtonA);
            }

            // The central automatic paddle is added only when the stage config names a type.
            RemoveCenterPaddle();
            if (config.PaddleCenter != PaddleAutoType.None)
            {
                SetCenterPaddle(config.PaddleCenter);
            }

            // The ball's static collision list is rebuilt from the sidebands. Paddles and the wall
            // are handed to Ball.Update separately.
            collisions.Clear();
            foreach (var sideband in sidebands)
            {
                collisions.AddRange(sideband.Collisions);
            }

            // Per-frame energy gain for each side, taken from the stage.
            energyInc[0] = (int)config.EnergyChargeSpeeds[0];
            energyInc[1] = (int)config.EnergyChargeSpeeds[1];

            // Serve side and energy reset come before the ball, because InitializeBall reads
            // bBeginLeft.
            InitializeMatch(game.MatchConfig.Serve);
            InitializeBall(config.BallAngle, config.BallSpeed);
        }

        /// <summary>
        /// Draws the Level texture and a zero-padded number, right-aligned, into renderLevelPoster
        /// and returns that same target. Each call therefore redraws the texture any earlier poster
        /// still holds. Example: 7 becomes "07".
        /// </summary>
        Texture2D GenerateLevelTexture(int levelNumber)
        {
            string leadingZero = "";
            // Only one leading zero is added, so 7 becomes "07" and 12 stays "12".
            if (levelNumber < 10)
            {
                leadingZero = "0";
            }
            // Clears to fully transparent black so only the text shows on the poster.
            game.GraphicsDevice.SetRenderTarget(renderLevelPoster);
            game.GraphicsDevice.Clear(ClearOptions.Target, new Color(new Vector4(0, 0, 0, 0)), 1f, 0);
            game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            game.SpriteBatch.Draw(levelTex, Vector2.Zero, Color.White);
            // The number's right edge meets the target's right edge, next to the Level texture
            // drawn at the origin.
            game.SpriteBatch.DrawString(numbersLevel, leadingZero + levelNumber.ToString(), new Vector2(renderLevelPoster.Width - numbersLevel.MeasureString(leadingZero + levelNumber.ToString()).X, 0), Color.White);

            game.SpriteBatch.End();

            game.GraphicsDevice.SetRenderTarget(null);

            // The render target is returned as a Texture2D and becomes the level poster.
            return renderLevelPoster;
        }

        /// <summary>
        /// Picks the stage config for the mode, queues the opening poster and builds the stage. It
        /// always ends in ShowingPosters, so play pauses until the poster has faded.
        /// </summary>
        void InitializeGameplay(Game1.MatchConfiguration.GameMode mode)
        {
            StageConfig stageconfig = null;

            // Versus and Practice use the single configured stage and show the Serve poster.
            if (mode == Game1.MatchConfiguration.GameMode.Versus || mode == Game1.MatchConfiguration.GameMode.Practice)
            {
                stageconfig = game.StageConfig;
                postersPassive.Add(new FaddingPoster(new Vector2(game.RenderBuffer.Width / 2, game.RenderBuffer.Height / 2), 3.0f, 1.0f, 0, AuraAlphaHit, 0, 30, 120, serveTex, game.Sound.GetCue("Level")));
			}
            else if (mode == Game1.MatchConfiguration.GameMode.Score)
            {
                // Score mode resets the hit count, shows the level poster and takes the stage
                // matching the current level.
                hits = 0;
                SetLevel(game.MatchConfig.Level);
                stageconfig = game.StagesConfig[game.MatchConfig.Level];                
            }
            // Builds the stage from the chosen configuration for the current mode.
            SetStageConfig(game.MatchConfig.Mode, stageconfig);

            // Play waits in ShowingPosters until the poster has finished.
            state = State.ShowingPosters;
        }

        /// <summary>
        /// Stores the level if it exists in StagesConfig and otherwise keeps the current one, saves
        /// it to the player data outside trial mode, and queues a poster showing the level as a
        /// 1-based number.
        /// </summary>
        void SetLevel(int level)
    	{
            // An out-of-range level is ignored and the current level stays.
            if (level < game.StagesConfig.Count)
            {
                game.MatchConfig.Level = level;
            }
            // Outside trial mode the reached level is also written to the player data.
            if (game.IsTrial == false)
			{
				game.PlayerData.Level = game.MatchConfig.Level;
			}

            // The poster shows Level + 1, so stage index 0 reads "01".
            Texture2D tex = GenerateLevelTexture(game.MatchConfig.Level + 1);
			postersPassive.Add(new FaddingPoster(new Vector2(game.RenderBuffer.Width / 2, game.RenderBuffer.Height / 2), 3.0f, 1.0f, 0, AuraAlphaHit, 0, 30, 120, tex, game.Sound.GetCue("Level")));
		}

        /// <summary>
        /// Advances every poster once and removes the finished ones after the loop through the
        /// paired list, which is left empty for the next call.
        /// </summary>
        void UpdatePosters(List<FaddingPoster> updateList, List<FaddingPoster> removeList)
        {
            foreach (var poster in updateList)
            {
                poster.Update();
                if (poster.IsFinished == true)
                {
                    removeList.Add(poster);
                }
            }

            // Removal happens after the loop because the list cannot change while it is
            // enumerated.
            foreach (var poster in removeList)
            {
                updateList.Remove(poster);
            }

            removeList.Clear();
        }
    }
}

/*
 * Runs the game's menu. It keeps the name of the current menu layout, reads the main player's pad
 * each update to move between options and change their values, and draws the layout plus extras
 * for some screens into an off-screen buffer that is then stretched to the window. Confirmed
 * options go to DoAction, which switches layouts, starts a match by copying menu values into the
 * shared match and stage configuration, or posts an exit message. A static main-player index,
 * picked on the "Press Start" screen, outlives instances and decides where the menu opens. Saving,
 * loading and messages are queued on the game's operation list, and system message boxes report
 * back through two callbacks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static Neon_Paddles.Backgrounds.Background3D;
using Neon_Paddles.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using XmlContentShared;

namespace Neon_Paddles.Screens
{
    /// <summary>
    /// A drawable game component, so the framework calls Update and Draw once it is enabled and
    /// visible. Most of the state it reads and writes lives on the Game1 instance it is built with:
    /// the player lists, match and stage configuration, operation queue and message list.
    /// </summary>
    public class MenuScreen:DrawableGameComponent
    {
        /// <summary>
        /// Bounds of the help page numbers. The current page is HelpIndex, and the layout name is
        /// built as "Help_" plus that number, so layouts named "Help_1" and "Help_2" must exist
        /// among the screens.
        /// </summary>
        private const int HelpMin = 1;
        private const int HelpMax = 2;

        /// <summary>
        /// The numeric values are compared with an option's selected index, so this order must
        /// match the order of values in every paddle option. Values 0 and 1 are large paddles, 2
        /// and 3 short ones, and the "Single" entries mean one paddle on that side.
        /// </summary>
        private enum PaddlesConfigType
        {
            SingleLarge,
            DoubleLarge,
            SingleShort,
            DoubleShort
        }

        /// <summary>
        /// Kept as Game1 because nearly every step reads or changes fields that only Game1 has.
        /// </summary>
        Game1 game;
        /// <summary>
        /// Input of the main player only; every navigation check in Update reads this one object.
        /// </summary>
        MenuInput input = new MenuInput();
        /// <summary>
        /// One input per pad, indexed by pad number, so on the controllers screen every pad can
        /// pick a side in the same update.
        /// </summary>
        MenuInput[] inputcontrollers = new MenuInput[4];
        /// <summary>
        /// Layouts by name, taken from the game in LoadContent. szCurrentScreen is the key of the
        /// layout shown and handled, so every name it is set to must be a key here.
        /// </summary>
        Dictionary<string, MenuScreenLayout> screens;
        string szCurrentScreen;
        /// <summary>
        /// Alpha of the pulsing highlight, moved by alphaOptionInc each update. Trace: 0, 8, … 248,
        /// then the step turns to -8 and it falls back to 0 before rising again. It stays within
        /// 0–248 and fits the byte cast used in Draw.
        /// </summary>
        int alphaOption;
        int alphaOptionInc = 8;
        SpriteFont numbersFont;
        /// <summary>
        /// Kept when the help pages are left, so a later visit through DoAction opens the page last
        /// viewed.
        /// </summary>
        int HelpIndex = HelpMin;
        Texture2D highscores_line;

        /// <summary>
        /// Static, so the choice outlives any MenuScreen instance. Initialize reads it to open on
        /// "Main" instead of "Press Start". It is cleared when that pad disconnects or when the
        /// menu returns to "Press Start".
        /// </summary>
        public static PlayerIndex? mainPlayerIndex = null;

        /// <summary>
        /// The cast means this component works only with a Game1; any other Game type throws
        /// InvalidCastException here.
        /// </summary>
        public MenuScreen(Game game):base(game)
        {
            this.game = (Game1)game;
        }

        public override void Initialize()
        {
            game.State = Game1.States.Menu;
            // A known main player skips the "Press Start" screen.
            if (!mainPlayerIndex.HasValue)
                szCurrentScreen = "Press Start";
            else
                szCurrentScreen = "Main";

            // A layout requested by the game overrides both choices above. Clearing the request
            // makes it apply to this one start only.
            if (game.MenuScreenLayout != null)
            {
                szCurrentScreen = game.MenuScreenLayout;
                game.MenuScreenLayout = null;
            }

            for (int i = 0; i < 4; i++ )
                inputcontrollers[i] = new MenuInput();

            // With a main player already chosen, both the current and the last snapshot of the
            // main input start with the B and Back bits set. These two buttons therefore begin
            // this screen in the held state rather than the released one.
            if (mainPlayerIndex.HasValue)
            {
                input.LastState.InputState |= (uint)(MenuInput.InputState.ButtonB | MenuInput.InputState.Back);
                input.State.InputState |= (uint)(MenuInput.InputState.ButtonB | MenuInput.InputState.Back);
            }

            base.Initialize();
        }
        protected override void LoadContent()
        {
            // The fonts and layouts come from Game1 and the line texture from its content manager.
            // If any of these throws, the component is disabled and hidden and a loading error is
            // queued for the game to handle.
            try
            {
                numbersFont = game.NumbersScoreFont;
                screens = game.MenuScreens;
                highscores_line = game.Content.Load<Texture2D>("Menus/horizontal line");
            }
            catch (Exception)
            {
                Enabled = false;
                Visible = false;
                game.Operations.Add(Game1.OperationType.LoadingError);
            }

            // Puts the saved music volume into the volume option (option 1 of "Options") and
            // applies it, so the option shown and the sound level agree from the start. The menu
            // track is requested afterwards.
            screens["Options"].Options[1].OptionSelected = game.Config.MusicVolume;
            AdjustMusicVolume();
            game.Sound.PlayMusic("menu", Sound.PlayMusicMode.StopIfDifferent);

            base.LoadContent();
        }
        public override void Update(GameTime gameTime)
        {
            // Sound updates and the config resync below run even while the system guide is open,
            // because the guide check comes after them.
            game.Sound.Update();

            // Set when the configuration has been loaded. The volume option is refreshed from it
            // once, and the flag is then cleared.
            if (game.bLoadConfig)
            {
                screens["Options"].Options[1].OptionSelected = game.Config.MusicVolume;
                AdjustMusicVolume();
                game.bLoadConfig = false;
            }

            // While the system guide overlay is up, no menu input is read.
            if (Guide.IsVisible)
                return;

            // A main pad that is no longer connected loses its role; the lines below then send the
            // menu back to "Press Start".
            if (mainPlayerIndex.HasValue)
            {
                GamePadState gs = GamePad.GetState(mainPlayerIndex.Value);
                if (!gs.IsConnected)
                    mainPlayerIndex = null;
            }
            // Only the main pad drives the menu. With no main pad, the menu is forced to "Press
            // Start", which also clears the index again through DoAction.
            if (mainPlayerIndex.HasValue)
                input.GetState(mainPlayerIndex.Value);
            else
                DoAction(GameOption.Actions.GoToMenuScreenLayout, "Press Start");           

            // On "Press Start" no navigation happens and the method returns early. All four pads
            // are polled through the shared input, and the last pad in order One to Four with a
            // new A or Pause press becomes the main player. The update after that moves the menu
            // to "Main".
            if (szCurrentScreen == "Press Start")
            {
                if (mainPlayerIndex.HasValue)
                    DoAction(GameOption.Actions.GoToMenuScreenLayout, "Main");
                else
                {
                    for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
                    {
                        input.GetState(p);
                        if (input.CheckNewInputState(MenuInput.InputState.ButtonA | MenuInput.InputState.Pause))
                            mainPlayerIndex = p;
                    }
                    // If a profile is signed in on that pad, a Player record is built for it and a
                    // load of its data is queued; otherwise PlayerData is left as it was.
                    if (mainPlayerIndex.HasValue && Gamer.SignedInGamers[mainPlayerIndex.Value] != null)
                    {
                        game.PlayerData = new Player(Gamer.SignedInGamers[mainPlayerIndex.Value]);
                        game.Operations.Add(Game1.OperationType.LoadPlayerData);
                    }
                }
                return;
            }

            // The stick and the D-pad move the value by 1; the D-pad moves it 10 further.
            if (input.CheckNewInputState(MenuInput.InputState.Left) && screens[szCurrentScreen].Options.Count > 0)
                screens[szCurrentScreen].SubOptionSelected.OptionSelected -= 1;
            if (input.CheckNewInputState(MenuInput.InputState.Right) && screens[szCurrentScreen].Options.Count > 0)
                screens[szCurrentScreen].SubOptionSelected.OptionSelected += 1;
            if (input.CheckNewInputState(MenuInput.InputState.DPadLeft) && screens[szCurrentScreen].Options.Count > 0)
                screens[szCurrentScreen].SubOptionSelected.OptionSelected -= 10;
            if (input.CheckNewInputState(MenuInput.InputState.DPadRight) && screens[szCurrentScreen].Options.Count > 0)
                screens[szCurrentScreen].SubOptionSelected.OptionSelected += 10;
            // Down and Up move the selection among the layout's options. Unlike the value changes
            // above, they run even on a layout with no options.
            if (input.CheckNewInputState(MenuInput.InputState.Down))
                screens[szCurrentScreen].OptionSelected += 1;
            if (input.CheckNewInputState(MenuInput.InputState.Up))
                screens[szCurrentScreen].OptionSelected -= 1;
            // Confirming an option that has an action plays the confirm sound and runs the action.
            // ActionDescription carries the action's argument; for GoToMenuScreenLayout it is the
            // name of the target layout.
            if (input.CheckNewInputState(MenuInput.InputState.ButtonA | MenuInput.InputState.Pause) && screens[szCurrentScreen].Options.Count > 0)
                if (screens[szCurrentScreen].SubOptionSelected.Action != GameOption.Actions.None)
                {
                    game.Sound.PlaySound("OptionOK");
                    DoAction(screens[szCurrentScreen].SubOptionSelected.Action, screens[szCurrentScreen].SubOptionSelected.ActionDescription);
                }
            // This per-screen handling runs for whatever layout is current after the confirm step
            // above, and before the Back check below.
            switch (szCurrentScreen)
            {
                // Each side's player limit comes from the paddle type chosen for the play mode
                // selected on "Play" (option 0 Score, 1 Versus, 2 Practice). The player lists are
                // trimmed to those limits, and then each pad can join or leave a side.
                case "Controllers Config":
                    int maxRightPlayers, maxLeftPlayers;
                    // Two players per side unless a mode below lowers it; a Play selection outside
                    // 0–2 keeps both limits at 2.
                    maxRightPlayers = maxLeftPlayers = 2;
                    switch (screens["Play"].OptionSelected)
                    {
                        case 0:
                            // Score mode needs a signed-in main player. Without one the menu
                            // returns to "Play", though the rest of this case still runs for this
                            // update.
                            if (Gamer.SignedInGamers[mainPlayerIndex.Value] == null)
                                DoAction(GameOption.Actions.GoToMenuScreenLayout, "Play");

                            maxRightPlayers = 0;
                            // A single-paddle type allows one left player, a double type two.
                            // Score mode never has right players.
                            maxLeftPlayers = screens["Config_Score Mode"].Options[1].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens["Config_Score Mode"].Options[1].OptionSelected == (int)PaddlesConfigType.SingleShort ? 1 : 2;

                            // The main player is forced to be on the left side. For example, a
                            // left list {Two} with main player One becomes {One}, while a list
                            // that already holds the main player is kept as it is.
                            if (!game.LeftPlayers.Contains(mainPlayerIndex.Value))
                            {
                                game.LeftPlayers.Clear();
                                game.LeftPlayers.Add(mainPlayerIndex.Value);
                            }
                            break;
                        case 1:
                            // The left side's paddle type decides how many left players are
                            // allowed, and the right side's paddle type how many right players.
                            maxLeftPlayers = screens["Config_Versus Mode"].Options[0].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens["Config_Versus Mode"].Options[0].OptionSelected == (int)PaddlesConfigType.SingleShort ? 1 : 2;
                            // The right side's limit comes from option 2 of the versus layout, in
                            // the same way as the left side's comes from option 0.
                            maxRightPlayers = screens["Config_Versus Mode"].Options[2].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens["Config_Versus Mode"].Options[2].OptionSelected == (int)PaddlesConfigType.SingleShort ? 1 : 2;
                            break;
                        case 2:
                            // Practice has no right side, like Score, but reads the paddle type
                            // from option 0 of its own layout.
                            maxRightPlayers = 0;
                            maxLeftPlayers = screens["Config_Practice Mode"].Options[0].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens["Config_Practice Mode"].Options[0].OptionSelected == (int)PaddlesConfigType.SingleShort ? 1 : 2;
                            break;
                    }
                    // Trims from the end, so the players added last are dropped first. For
                    // example, changing a side from a double to a single paddle type with two
                    // players keeps only the first one.
                    while (game.LeftPlayers.Count > maxLeftPlayers)
                        game.LeftPlayers.RemoveAt(game.LeftPlayers.Count - 1);
                    while (game.RightPlayers.Count > maxRightPlayers)
                        game.RightPlayers.RemoveAt(game.RightPlayers.Count - 1);

                    // Each pad is polled through its own input object, so new presses are tracked
                    // per pad rather than through the main input.
                    for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                    {
                        inputcontrollers[AuxFunc.PlayerIndexToNum(i)].GetState(i);
                        
                        // Pushing left moves a pad one step left: from the right side to the
                        // middle, or from the middle onto the left side if there is room. A pad
                        // already on the left is not added twice. Pushing right mirrors this.
                        if (inputcontrollers[AuxFunc.PlayerIndexToNum(i)].CheckNewInputState(MenuInput.InputState.Left))
                        {
                            if (game.RightPlayers.Contains(i))
                                game.RightPlayers.Remove(i);
                            else
                            {
                                if (game.LeftPlayers.Count < maxLeftPlayers && !game.LeftPlayers.Contains(i))
                                    game.LeftPlayers.Add(i);
                            }
                            // After a left press, a pad that reports itself disconnected is taken
                            // off the left side; the same check for the right side follows a right
                            // press.
                            GamePadState gs = GamePad.GetState(i);
                            if (!gs.IsConnected && game.LeftPlayers.Contains(i))
                                game.LeftPlayers.Remove(i);
                        }
                        else if (inputcontrollers[AuxFunc.PlayerIndexToNum(i)].CheckNewInputState(MenuInput.InputState.Right))
                        {
                            if (game.LeftPlayers.Contains(i))
                                game.LeftPlayers.Remove(i);
                            else
                            {   
                                if (game.RightPlayers.Count < maxRightPlayers && !game.RightPlayers.Contains(i))
                                    game.RightPlayers.Add(i);
                            }
                            GamePadState gs = GamePad.GetState(i);
                            if (!gs.IsConnected && game.RightPlayers.Contains(i))
                                game.RightPlayers.Remove(i);
                        }
                        // Y flips this pad's LeftSticks flag. Draw shows a set flag as the
                        // controller icon and a clear flag as the keyboard icon.
                        if (inputcontrollers[AuxFunc.PlayerIndexToNum(i)].CheckNewInputState(MenuInput.InputState.ButtonY))
                            game.MatchConfig.LeftSticks[AuxFunc.PlayerIndexToNum(i)] = game.MatchConfig.LeftSticks[AuxFunc.PlayerIndexToNum(i)] ? false : true;
                    }
                    break;
                // Score mode needs a signed-in main player, and its level option may not go past
                // PlayerData.Level.
                case "Config_Score Mode":
                    if (Gamer.SignedInGamers[mainPlayerIndex.Value] == null)
                    {
                        DoAction(GameOption.Actions.GoToMenuScreenLayout, "Play");
                        break;
                    }
                    // A level above the unlocked one is corrected in one of three ways. After a
                    // left press it becomes the highest unlocked level. After a right press it
                    // wraps to 0. In any other case it is clamped to the unlocked level. For
                    // example, with level 4 unlocked, a right press that moves the value to 5
                    // gives 0.
                    if (screens[szCurrentScreen].Options[0].OptionSelected>game.PlayerData.Level)
                    {
                        if (input.CheckNewInputState(MenuInput.InputState.LeftLeftStick | MenuInput.InputState.DPadLeft | MenuInput.InputState.Left))
                            screens[szCurrentScreen].Options[0].OptionSelected = game.PlayerData.Level;
                        else if (input.CheckNewInputState(MenuInput.InputState.RightLeftStick | MenuInput.InputState.DPadRight | MenuInput.InputState.Right))
                            screens[szCurrentScreen].Options[0].OptionSelected = 0;
                        else
                            screens[szCurrentScreen].Options[0].OptionSelected = game.PlayerData.Level;
                    }
                    // In trial mode, X opens a message box with three start-level buttons, its
                    // text cut to at most 250 characters. EndShowScoreModeTrialStage handles the
                    // choice, and any exception from the guide is ignored.
                    if (input.CheckNewInputState(MenuInput.InputState.ButtonX) && Guide.IsTrialMode)
                        try
                        {
                            if (!Guide.IsVisible)
                            {
                                Guide.BeginShowMessageBox(mainPlayerIndex.Value, " ", Resources.ScoreMode_trial.Substring(0, Math.Min(250, Resources.ScoreMode_trial.Length)), new string[] { "15", "22", "43" }, 0, MessageBoxIcon.None, EndShowScoreModeTrialStage, null);
                            }
                        }
                        catch (Exception) { };
                    break;
                // This screen reads the held state instead of new presses, so holding a direction
                // changes the area by 1 on every update. The stick moves X and Y, D-pad left and
                // right change the width, and the height is not changed here.
                case "Screen Size":
                    Rectangle rect = game.Config.ScreenArea;
                    if ((input.State.InputState & (uint)MenuInput.InputState.LeftLeftStick) != 0)
                        rect.X -= 1;
                    if ((input.State.InputState & (uint)MenuInput.InputState.RightLeftStick) != 0)
                        rect.X += 1;

                    if ((input.State.InputState & (uint)MenuInput.InputState.UpLeftStick) != 0)
                        rect.Y -= 1;
                    if ((input.State.InputState & (uint)MenuInput.InputState.DownLeftStick) != 0)
                        rect.Y += 1;

                    if ((input.State.InputState & (uint)MenuInput.InputState.DPadLeft) != 0)
                        rect.Width -= 1;
                    if ((input.State.InputState & (uint)MenuInput.InputState.DPadRight) != 0)
                        rect.Width += 1;
                    game.Config.ScreenArea = rect;
                    // X restores the area through ResetScreenArea, after this update's changes
                    // have already been stored.
                    if (input.CheckNewInputState(MenuInput.InputState.ButtonX))
                        game.Config.ResetScreenArea();
                    break;
                // While this layout is open, the volume option is written to the config and
                // applied on every update. Saving happens only when the layout is left with Back.
                case "Options":
                    game.Config.MusicVolume = screens[szCurrentScreen].Options[1].OptionSelected;
                    AdjustMusicVolume();
                    break;
                case "Main":
                    // In trial mode, X on the main layout queues the unlock operation.
                    if (Guide.IsTrialMode && input.CheckNewInputState(MenuInput.InputState.ButtonX))
                        game.Operations.Add(Game1.OperationType.UnlockCompleteGame);
                    break;
                case "High Scores":
                    // On a non-trial game with a signed-in main player, X asks whether to insert
                    // the player's own best score. EndShowHighScoreInsert acts on the answer, and
                    // exceptions from the guide are swallowed.
                    try
                    {
                        if (input.CheckNewInputState(MenuInput.InputState.ButtonX) && !Guide.IsTrialMode && Gamer.SignedInGamers[mainPlayerIndex.Value] != null)
                            try
                            {
                                if (!Guide.IsVisible)
                                    Guide.BeginShowMessageBox(mainPlayerIndex.Value, " ", Resources.HighScore_insert.Substring(0, Math.Min(Resources.HighScore_insert.Length, 250)), new string[] { Resources.No, Resources.Yes }, 0, MessageBoxIcon.Warning, EndShowHighScoreInsert, null);
                            }
                            catch (Exception) { }
                    }
                    catch (Exception) { }
                    break;
                default:
                    // Left and right step the page between HelpMin and HelpMax, and the layout
                    // name is rebuilt from the index. For example, a right press on "Help_1" leads
                    // to "Help_2", and a further right press stays there.
                    if (szCurrentScreen.Contains("Help_"))
                    {
                        if (input.CheckNewInputState(MenuInput.InputState.Left) && HelpIndex > HelpMin)
                            HelpIndex--;
                        else if (input.CheckNewInputState(MenuInput.InputState.Right) && HelpIndex < HelpMax)
                            HelpIndex++;
                        szCurrentScreen = "Help_" + HelpIndex;
                            
                    }
                    break;
            }
                

            // B or Back plays the back sound, queues a save when leaving "Options", and goes to
            // the layout named in the current layout's Back field.
            if (input.CheckNewInputState(MenuInput.InputState.ButtonB | MenuInput.InputState.Back))
            {
                game.Sound.PlaySound("OptionBack");
                if (szCurrentScreen == "Options")
                    game.Operations.Add(Game1.OperationType.SaveOptions);
                DoAction(GameOption.Actions.GoToMenuScreenLayout, screens[szCurrentScreen].Back);
            }
            
            // One step of the highlight pulse; see alphaOption for the range.
            alphaOption += alphaOptionInc;
            if (alphaOption < 1 || alphaOption > 246)
                alphaOptionInc = -alphaOptionInc;

            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            // Everything is drawn into RenderBuffer first and stretched onto the window at the end
            // of this method, so positions here are in buffer coordinates.
            game.GraphicsDevice.SetRenderTarget(game.RenderBuffer);

            game.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1, 0);

            // The first pass draws the layout, the screen extras and the solid parts of the
            // selection marker with non-premultiplied alpha blending.
            game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            screens[szCurrentScreen].Draw(game.SpriteBatch);
            switch (szCurrentScreen)
            {
                case "Main":
                    if (!Guide.IsTrialMode)
                        break;
                    // In trial mode, the main layout's first image is drawn with its bottom-right
                    // corner at (1728, 972).
                    game.SpriteBatch.Draw(screens[szCurrentScreen].Images[0].ImageTexture,new Vector2(1728-screens[szCurrentScreen].Images[0].ImageTexture.Width,972-screens[szCurrentScreen].Images[0].ImageTexture.Height),Color.White);
                    break;
                case "Controllers Config":
                    // Each pad gets a panel on a row of its own, at y = 180 + 180 × pad number.
                    // Unassigned pads sit in the centre column. Left players are placed two and
                    // then one panel widths left of it in list order, right players two and then
                    // one widths right. For example, with buffer width 1000 and panel width 100:
                    // centre 450, left 250 then 350, right 650 then 550.
                    for(PlayerIndex i=PlayerIndex.One;i<=PlayerIndex.Four;i++)
                    {
                        if (game.LeftPlayers.Contains(i))
                        {
                            int x = (game.RenderBuffer.Width >> 1) - (game.Layouts[(int)Game1.LayoutsIndex.Panel].Width >> 1) - (game.Layouts[(int)Game1.LayoutsIndex.Panel].Width << 1) + game.Layouts[(int)Game1.LayoutsIndex.Panel].Width * game.LeftPlayers.IndexOf(i);
                            int y = (AuxFunc.PlayerIndexToNum(i) * 180) + 180;
                            game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.Panel], new Vector2(x,y), Color.White);
                            // The icon shows the pad's LeftSticks flag. A set flag puts the
                            // controller icon 160 left of the panel's x; a clear flag puts the
                            // keyboard icon 7 past the panel's right edge.
                            Texture2D icon = game.MatchConfig.LeftSticks[AuxFunc.PlayerIndexToNum(i)] ? game.Layouts[(int)Game1.LayoutsIndex.IconController] : game.Layouts[(int)Game1.LayoutsIndex.IconKeyboard];
                            int iconOffsetX = game.MatchConfig.LeftSticks[AuxFunc.PlayerIndexToNum(i)] ? -160 : 7 + game.Layouts[(int)Game1.LayoutsIndex.Panel].Width;
                            game.SpriteBatch.Draw(icon, new Vector2(x+iconOffsetX, y), Color.White);
                        }
                        else if (game.RightPlayers.Contains(i))
                        {
                            // Mirror of the left-side placement: the first right player is
                            // furthest from the centre.
                            int x = (game.RenderBuffer.Width >> 1) - (game.Layouts[(int)Game1.LayoutsIndex.Panel].Width >> 1) + (game.Layouts[(int)Game1.LayoutsIndex.Panel].Width << 1) - game.Layouts[(int)Game1.LayoutsIndex.Panel].Width * game.RightPlayers.IndexOf(i);
                            int y = (AuxFunc.PlayerIndexToNum(i) * 180) + 180;
                            game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.Panel], new Vector2(x, y), Color.White);
                            Texture2D icon = game.MatchConfig.LeftSticks[AuxFunc.PlayerIndexToNum(i)] ? game.Layouts[(int)Game1.LayoutsIndex.IconController] : game.Layouts[(int)Game1.LayoutsIndex.IconKeyboard];
                            int iconOffsetX = game.MatchConfig.LeftSticks[AuxFunc.PlayerIndexToNum(i)] ? -160 : 7 + game.Layouts[(int)Game1.LayoutsIndex.Panel].Width;
                            game.SpriteBatch.Draw(icon, new Vector2(x + iconOffsetX, y), Color.White);
                        }
                        else
                            game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.Panel], new Vector2((game.RenderBuffer.Width >> 1) - (game.Layouts[(int)Game1.LayoutsIndex.Panel].Width >> 1), (AuxFunc.PlayerIndexToNum(i) * 180) + 180), Color.White);

                    }
                    break;
                case "High Scores":
                    // Each entry gets a row 60 high, starting at y 190. The rank and name start at
                    // centre − 650, the score is right-aligned to centre + 650, and a line fills
                    // the gap between them.
                    for (int i = 0; i < game.HighScores.Count; i++)
                    {
                        string zeroPadding = "";
                        // Pads the score with zeros to the digit count of uint.MaxValue, which is
                        // ten. For example, score 1234 becomes "0000001234"; a score of ten or
                        // more digits is drawn as it is.
                        for (int j = 0; j < uint.MaxValue.ToString().Length - game.HighScores[i].Score.ToString().Length; j++)
                            zeroPadding += "0";
                        // Ranks below 10 get a leading zero, so index 0 shows "01." and index 9
                        // shows "10.".
                        String name = (i < 9 ? "0" : "") + (i + 1).ToString() + ".  " + game.HighScores[i].Name;
                        game.SpriteBatch.DrawString(game.MenuFont, name, new Vector2((game.RenderBuffer.Width>>1)-650, 190 + i * 60), Color.White);
                        String score=zeroPadding+game.HighScores[i].Score;
                        game.SpriteBatch.DrawString(game.MenuFont,score, new Vector2((game.RenderBuffer.Width >> 1) + 650 - game.MenuFont.MeasureString(score).X, 190 + i * 60), Color.White);
                        // The line starts 20 after the end of the name, stops 20 before the start
                        // of the score, and sits 40 below the row top. Its width is the gap
                        // between the name's end and the score's start, minus 40.
                        game.SpriteBatch.Draw(highscores_line, new Rectangle((game.RenderBuffer.Width >> 1) - 650 + (int)game.MenuFont.MeasureString(name).X + 20, 190 + i * 60 + 40, (game.RenderBuffer.Width >> 1) + 650 - (int)game.MenuFont.MeasureString(score).X - ((game.RenderBuffer.Width >> 1) - 650 + (int)game.MenuFont.MeasureString(name).X) - 40, highscores_line.Height), Color.White);
                    }
                    // A signed-in, non-trial main player also sees their own gamertag and best
                    // score, formatted like the table rows, on a row at y 190 + 11 × 60 + 22 =
                    // 872. The layout's first image is centred horizontally at y 817.
                    if (Gamer.SignedInGamers[mainPlayerIndex.Value] != null && !Guide.IsTrialMode)
                    {
                        string zeroPadding = "";
                        for (int j = 0; j < uint.MaxValue.ToString().Length - game.PlayerData.HighScore.ToString().Length; j++)
                            zeroPadding += "0";
                        String name = game.PlayerData.Gamer.Gamertag;
                        game.SpriteBatch.DrawString(game.MenuFont, name, new Vector2((game.RenderBuffer.Width >> 1) - 650, 190 + 11 * 60 + 22),Color.White);
                        String score =zeroPadding+ game.PlayerData.HighScore;
                        game.SpriteBatch.DrawString(game.MenuFont, score, new Vector2((game.RenderBuffer.Width >> 1) + 650 - game.MenuFont.MeasureString(score).X, 190 + 11 * 60 + 22), Color.White);
                        game.SpriteBatch.Draw(highscores_line, new Rectangle((game.RenderBuffer.Width >> 1) - 650 + (int)game.MenuFont.MeasureString(name).X + 20, 190 + 11 * 60 + 22 + 40, (game.RenderBuffer.Width >> 1) + 650 - (int)game.MenuFont.MeasureString(score).X - ((game.RenderBuffer.Width >> 1) - 650 + (int)game.MenuFont.MeasureString(name).X) - 40, highscores_line.Height), Color.White);
                        game.SpriteBatch.Draw(screens[szCurrentScreen].Images[0].ImageTexture,new Vector2((game.RenderBuffer.Width>>1)-(screens["High Scores"].Images[0].ImageTexture.Width>>1),817),Color.White);
                    }
                    break;
                case "Config_Score Mode":
                    string nStr;
                    
                        // Shows the selected level counted from 1 and padded to two digits,
                        // right-aligned to the option's right edge. For example, value 0 shows
                        // "01", 8 shows "09" and 9 shows "10".
                        if (screens[szCurrentScreen].Options[0].OptionSelected < 9)
                            nStr = "0";
                        else
                            nStr = "";

                        nStr += (screens[szCurrentScreen].Options[0].OptionSelected + 1).ToString();
                        game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[0].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[0].Top + 10), Color.White);
                        // In trial mode, the layout's first image is centred horizontally at y
                        // 750.
                        if (Guide.IsTrialMode)
                            game.SpriteBatch.Draw(screens[szCurrentScreen].Images[0].ImageTexture, new Vector2((game.RenderBuffer.Width >> 1) - (screens[szCurrentScreen].Images[0].ImageTexture.Width >> 1), 200 + 550), Color.White);
                    break;
                case "Config_Versus Mode":
                    // Option 6 shows the points needed to win, (value + 1) × 5, the same formula
                    // DoAction uses: value 0 shows "05" and value 1 shows "10".
                    nStr = "";
                    if (screens[szCurrentScreen].Options[6].OptionSelected < 1)
                        nStr += "0";
                    nStr += ((screens[szCurrentScreen].Options[6].OptionSelected + 1) * 5).ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[6].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[6].Top - 12), Color.White);

                    // Options 12 and 15 show value × 5 padded to three digits: 0 gives "000", 1
                    // gives "005", 2 gives "010" and 20 gives "100". Options 13 and 16 show the
                    // raw value padded to two digits. ConfigCommon turns these same values into
                    // sideband probabilities and periods.
                    nStr = "";
                    if (screens[szCurrentScreen].Options[12].OptionSelected < 20)
                        nStr += "0";
                    if (screens[szCurrentScreen].Options[12].OptionSelected < 2)
                        nStr += "0";
                    nStr += (screens[szCurrentScreen].Options[12].OptionSelected * 5).ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[12].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[12].Top - 12), Color.White);
            
                    nStr = "";
                    if (screens[szCurrentScreen].Options[13].OptionSelected < 10)
                        nStr += "0";
                    nStr += screens[szCurrentScreen].Options[13].OptionSelected.ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[13].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[13].Top - 12), Color.White);
            
                    nStr = "";
                    if (screens[szCurrentScreen].Options[15].OptionSelected < 20)
                        nStr += "0";
                    if (screens[szCurrentScreen].Options[15].OptionSelected < 2)
                        nStr += "0";
                    nStr += (screens[szCurrentScreen].Options[15].OptionSelected * 5).ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[15].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[15].Top - 12), Color.White);

                    nStr = "";
                    if (screens[szCurrentScreen].Options[16].OptionSelected < 10)
                        nStr += "0";
                    nStr += screens[szCurrentScreen].Options[16].OptionSelected.ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[16].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[16].Top - 12), Color.White);
                    break;
                case "Config_Practice Mode":
                    // Uses the same formats as the versus screen: option 4 and options 12 and 15
                    // as value × 5 in three digits, options 5, 13 and 16 as two-digit values.
                    nStr = "";
                    if (screens[szCurrentScreen].Options[4].OptionSelected < 20)
                        nStr += "0";
                    if (screens[szCurrentScreen].Options[4].OptionSelected < 2)
                        nStr += "0";
                    nStr += (screens[szCurrentScreen].Options[4].OptionSelected * 5).ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[4].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[4].Top - 12), Color.White);
            
                    nStr = "";
                    if (screens[szCurrentScreen].Options[5].OptionSelected < 10)
                        nStr += "0";
                    nStr += screens[szCurrentScreen].Options[5].OptionSelected.ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[5].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[5].Top - 12), Color.White);

                    nStr = "";
                    if (screens[szCurrentScreen].Options[12].OptionSelected < 20)
                        nStr += "0";
                    if (screens[szCurrentScreen].Options[12].OptionSelected < 2)
                        nStr += "0";
                    nStr += (screens[szCurrentScreen].Options[12].OptionSelected * 5).ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[12].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[12].Top - 12), Color.White);
            
                    nStr = "";
                    if (screens[szCurrentScreen].Options[13].OptionSelected < 10)
                        nStr += "0";
                    nStr += screens[szCurrentScreen].Options[13].OptionSelected.ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[13].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[13].Top - 12), Color.White);
            
                    nStr = "";
                    if (screens[szCurrentScreen].Options[15].OptionSelected < 20)
                        nStr += "0";
                    if (screens[szCurrentScreen].Options[15].OptionSelected < 2)
                        nStr += "0";
                    nStr += (screens[szCurrentScreen].Options[15].OptionSelected * 5).ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[15].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[15].Top - 12), Color.White);

                    nStr = "";
                    if (screens[szCurrentScreen].Options[16].OptionSelected < 10)
                        nStr += "0";
                    nStr += screens[szCurrentScreen].Options[16].OptionSelected.ToString();
                    game.SpriteBatch.DrawString(numbersFont, nStr, new Vector2(screens[szCurrentScreen].Options[16].Right - numbersFont.MeasureString(nStr).X, screens[szCurrentScreen].Options[16].Top - 12), Color.White);
                    break;
                case "Screen Size":
                        // Fills the adjustable screen area in gray so its size and position can be
                        // seen, then draws the images of the "Screen Size_res" layout over it.
                        game.SpriteBatch.Draw(game.Colors[(int)Game1.ColorsIndex.Gray], game.Config.ScreenArea, Color.LightGray);
                        screens["Screen Size_res"].DrawImages(game.SpriteBatch);
                    break;
                default:
                    // The help arrows are anchored at 90% of the buffer's width and height and
                    // drawn at a quarter of the texture size. The back arrow appears only when an
                    // earlier page exists, and the flipped forward arrow only when a later one
                    // does.
                    if (szCurrentScreen.Contains("Help_"))
                    {
                        Texture2D arrow=game.Layouts[(int)Game1.LayoutsIndex.Arrow];
                        int x = game.RenderBuffer.Width - (int)(game.RenderBuffer.Width * 0.1f);
                        int y = game.RenderBuffer.Height - (int)(game.RenderBuffer.Height * 0.1f);
                        float scale = 0.25f;

                        int w=(int)(arrow.Width*scale);
                        int h=(int)(arrow.Height*scale);
                        if (HelpIndex > HelpMin)
                            game.SpriteBatch.Draw(arrow, new Vector2(x - (w << 1) - 20, y - h), null, Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                        if (HelpIndex < HelpMax)
                            game.SpriteBatch.Draw(arrow, new Vector2(x -w , y - h), null, Color.White, 0, Vector2.Zero, scale, SpriteEffects.FlipHorizontally, 0);
                    }
                    break;
            }
            // Marks the selected option. An option with fewer than two value names gets paddle
            // sprites on both sides. One with a list of values gets a square arrow, as high as the
            // option, 20 away from each side, with the right arrow flipped.
            if (screens[szCurrentScreen].Options.Count > 0)
            {
                if (screens[szCurrentScreen].SubOptionSelected.OptionsName.Count < 2)
                {
                    // The solid paddle sprites are centred vertically on the option, and their
                    // outer edges lie half a PaddleHorizontal2 width beyond the option's left and
                    // right edges.
                    game.SpriteBatch.Draw(game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal1], new Vector2(screens[szCurrentScreen].SubOptionSelected.Left - (game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal2].Width >> 1), screens[szCurrentScreen].SubOptionSelected.Top + ((screens[szCurrentScreen].SubOptionSelected.Height - game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal1].Height) >> 1)), Color.White);
                    game.SpriteBatch.Draw(game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal1], new Vector2(screens[szCurrentScreen].SubOptionSelected.Right + (game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal2].Width >> 1) - game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal1].Width, screens[szCurrentScreen].SubOptionSelected.Top + ((screens[szCurrentScreen].SubOptionSelected.Height - game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal1].Height) >> 1)), Color.White);
                }
                else
                {
                    game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.Arrow], new Rectangle(screens[szCurrentScreen].SubOptionSelected.Left - 20 - screens[szCurrentScreen].SubOptionSelected.Height, screens[szCurrentScreen].SubOptionSelected.Position.Y, screens[szCurrentScreen].SubOptionSelected.Height, screens[szCurrentScreen].SubOptionSelected.Height), Color.White);
                    game.SpriteBatch.Draw(game.Layouts[(int)Game1.LayoutsIndex.Arrow], new Rectangle(screens[szCurrentScreen].SubOptionSelected.Right + 20, screens[szCurrentScreen].SubOptionSelected.Top, screens[szCurrentScreen].SubOptionSelected.Height, screens[szCurrentScreen].SubOptionSelected.Height), null, Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, .5f);
                }
            }
            game.SpriteBatch.End();

            // The second pass uses additive blending for the glow sprites and the selected
            // option's main image, all with the pulsing alpha, so they brighten and fade over the
            // first pass.
            game.SpriteBatch.Begin(SpriteSortMode.Deferred, Game1.AdditiveBlend);
            if (screens[szCurrentScreen].Options.Count > 0)
            {
                if (screens[szCurrentScreen].SubOptionSelected.OptionsName.Count < 2)
                {
                    game.SpriteBatch.Draw(game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal2], new Vector2(screens[szCurrentScreen].SubOptionSelected.Left - game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal2].Width + (game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal1].Width >> 1), screens[szCurrentScreen].SubOptionSelected.Top + ((screens[szCurrentScreen].SubOptionSelected.Height - game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal2].Height) >> 1)), new Color(Color.White, (byte)alphaOption));
                    game.SpriteBatch.Draw(game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal2], new Vector2(screens[szCurrentScreen].SubOptionSelected.Right + (game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal1].Width << 1) + (game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal1].Width >> 1) - (game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal2].Width >> 1), screens[szCurrentScreen].SubOptionSelected.Top + ((screens[szCurrentScreen].SubOptionSelected.Height - game.Sprites[(int)Game1.SpritesIndex.PaddleHorizontal2].Height) >> 1)), new Color(Color.White, (byte)alphaOption));
                }
                // The selected option's main image is drawn again at its own position and size, so
                // it appears to pulse.
                game.SpriteBatch.Draw(screens[szCurrentScreen].SubOptionSelected.MainOption.ImageTexture, new Rectangle(screens[szCurrentScreen].SubOptionSelected.MainOption.Position.X, screens[szCurrentScreen].SubOptionSelected.MainOption.Position.Y, screens[szCurrentScreen].SubOptionSelected.MainOption.Width, screens[szCurrentScreen].SubOptionSelected.MainOption.Height), new Color(Color.White, (byte)alphaOption));
            }
            
            game.SpriteBatch.End();

            //Draw to window
            game.GraphicsDevice.SetRenderTarget(null);
            // Stretches the finished buffer over the whole back buffer, whatever the window size.
            game.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            
            game.SpriteBatch.Draw(game.RenderBuffer, new Rectangle(0, 0, game.GraphicsDevice.PresentationParameters.BackBufferWidth, game.GraphicsDevice.PresentationParameters.BackBufferHeight), Color.White);
            
            game.SpriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>
        /// Copies the settings shared by Versus and Practice from the named layout into the match
        /// and stage configuration. Both layouts must keep these at the same indices: 0 paddle
        /// type, 1 left energy speed, 8 goal posts, 9 obstacles, 10 paddle centre, 11 scenario,
        /// 12–14 left sideband and 15–17 right sideband. LeftPlayers must hold at least one pad.
        /// </summary>
        private void ConfigCommon(string screen)
        {
            game.MatchConfig.PaddlesSize[(int)Game1.MatchConfiguration.PaddlesPosition.Player1] = (screens[screen].Options[0].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens[screen].Options[0].OptionSelected == (int)PaddlesConfigType.DoubleLarge) ? PaddleSizes.Large : PaddleSizes.Short;
            game.MatchConfig.PaddlesSize[(int)Game1.MatchConfiguration.PaddlesPosition.Player2] = (screens[screen].Options[0].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens[screen].Options[0].OptionSelected == (int)PaddlesConfigType.DoubleLarge) ? PaddleSizes.Large : PaddleSizes.Short;

            game.MatchConfig.PaddlesNumber[0] = screens[screen].Options[0].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens[screen].Options[0].OptionSelected == (int)PaddlesConfigType.SingleShort ? 1 : 2;
            // Paddle 0 is driven by the first left player. Paddle 1 is driven by the second left
            // player, or by the first again when only one is on the left.
            game.MatchConfig.PaddlesController[0] = game.LeftPlayers[0];
            game.MatchConfig.PaddlesController[1] = game.LeftPlayers.Count > 1 ? game.LeftPlayers[1] : game.LeftPlayers[0];
            // Each table maps an option's selected index to an enum value in order, so the index
            // must stay within the table's length. For example, value 2 of option 1 gives
            // EnergyChargeSpeed.Medium.
            EnergyChargeSpeed[] speeds = { EnergyChargeSpeed.None, EnergyChargeSpeed.Slow, EnergyChargeSpeed.Medium, EnergyChargeSpeed.Fast };
            game.StageConfig.EnergyChargeSpeeds[0] = speeds[screens[screen].Options[1].OptionSelected];
            SidesType[] goalposts = { SidesType.None, SidesType.Left, SidesType.Right, SidesType.Both };
            game.StageConfig.GoalPosts = goalposts[screens[screen].Options[8].OptionSelected];
            UpDownType[] obstacles = { UpDownType.None, UpDownType.Up, UpDownType.Down, UpDownType.Both };
            game.StageConfig.Obstacles = obstacles[screens[screen].Options[9].OptionSelected];
            PaddleAutoType[] autocenter = { PaddleAutoType.None, PaddleAutoType.Fixed, PaddleAutoType.Move };
            game.StageConfig.PaddleCenter = autocenter[screens[screen].Options[10].OptionSelected];
            // Index 0 and 1 name a background; index 2 maps to the enum's default value.
            Background3DType[] scenarios = { Background3DType.StarshipCorridor, Background3DType.TurboSphere, default(Background3DType) };
            game.MatchConfig.Scenario = scenarios[screens[screen].Options[11].OptionSelected];

            // A sideband moves when its probability value is above 0. The value is multiplied by 5
            // for the probability, and the period value by 60; for example, values 4 and 3 give 20
            // and 180.
            game.StageConfig.SidebandTypes[(int)Game1.StageConfiguration.SidebandLocation.Left] = screens[screen].Options[12].OptionSelected > 0 ? SidebandType.Move : SidebandType.Fixed;
            game.StageConfig.SidebandMoveProbabilities[(int)Game1.StageConfiguration.SidebandLocation.Left] = screens[screen].Options[12].OptionSelected * 5;
            game.StageConfig.SidebandMovePeriods[(int)Game1.StageConfiguration.SidebandLocation.Left] = screens[screen].Options[13].OptionSelected * 60;
            SidebandSpeed[] sidebandspeeds = { SidebandSpeed.Slow, SidebandSpeed.Medium, SidebandSpeed.Fast };
            game.StageConfig.SidebandSpeeds[(int)Game1.StageConfiguration.SidebandLocation.Left] = sidebandspeeds[screens[screen].Options[14].OptionSelected];
            game.StageConfig.SidebandTypes[(int)Game1.StageConfiguration.SidebandLocation.Right] = screens[screen].Options[15].OptionSelected > 0 ? SidebandType.Move : SidebandType.Fixed;
            game.StageConfig.SidebandMoveProbabilities[(int)Game1.StageConfiguration.SidebandLocation.Right] = screens[screen].Options[15].OptionSelected * 5;
            game.StageConfig.SidebandMovePeriods[(int)Game1.StageConfiguration.SidebandLocation.Right] = screens[screen].Options[16].OptionSelected * 60;
            game.StageConfig.SidebandSpeeds[(int)Game1.StageConfiguration.SidebandLocation.Right] = sidebandspeeds[screens[screen].Options[17].OptionSelected];
        }
        /// <summary>
        /// Maps the volume option to the sound volume: Off sets -96 and stops the music, Low sets
        /// -48, High sets 0, and any other value sets -24. Every setting except Off requests the
        /// menu track. The default label sits before the High case, which does not change which
        /// case runs.
        /// </summary>
        public void AdjustMusicVolume()
        {
            switch (screens["Options"].Options[1].OptionSelected)
            {
                case (int)Game1.MusicVolume.Off:
                    game.Sound.MusicVolume = -96;
                    game.Sound.StopMusic();
                    break;
                case (int)Game1.MusicVolume.Low:
                    game.Sound.MusicVolume = -48;
                    game.Sound.PlayMusic("menu", Sound.PlayMusicMode.StopIfDifferent);
                    break;
                default:
                    game.Sound.MusicVolume = -24;
                    game.Sound.PlayMusic("menu", Sound.PlayMusicMode.StopIfDifferent);
                    break;
                case (int)Game1.MusicVolume.High:
                    game.Sound.MusicVolume = 0;
                    game.Sound.PlayMusic("menu", Sound.PlayMusicMode.StopIfDifferent);
                    break;
            }
        }

        /// <summary>
        /// Callback of the high-score box. A null result means it was closed without a choice, and
        /// button 1 is "Yes" in the {No, Yes} list. An entry with the same gamertag and score is
        /// not added twice; a new one is added and saved through the SaveOptions operation.
        /// </summary>
        void EndShowHighScoreInsert(IAsyncResult result)
        {
            var dialogResult = Guide.EndShowMessageBox(result);

            if (dialogResult.HasValue)
            {
                if (dialogResult == 1)
                {
                    if (game.HighScores.Contains(game.PlayerData.Gamer.Gamertag, game.PlayerData.HighScore))
                    {
                        game.TextMessage = Resources.HighScore_NameAlreadyExists;
                        game.Operations.Add(Game1.OperationType.ShowMessage);
                    }
                    else
                    {
                        game.HighScores.Add(game.PlayerData.Gamer.Gamertag, game.PlayerData.HighScore);
                        game.Operations.Add(Game1.OperationType.SaveOptions);
                    }
                }
            }             
        }
        /// <summary>
        /// Callback of the trial level box. Any choice moves to "Controllers Config" and sets the
        /// level index one below the button label, because levels are shown counted from 1: "15"
        /// gives 14, "22" gives 21 and "43" gives 42. Closing without a choice changes nothing.
        /// </summary>
        void EndShowScoreModeTrialStage(IAsyncResult result)
        {
            var dialogResult = Guide.EndShowMessageBox(result);

            if (dialogResult.HasValue)
            {
                DoAction(GameOption.Actions.GoToMenuScreenLayout, "Controllers Config");
                if (dialogResult == 0)
                {
                    screens["Config_Score Mode"].Options[0].OptionSelected = 14;
                }
                else if (dialogResult == 1)
                {
                    screens["Config_Score Mode"].Options[0].OptionSelected = 21;
                }
                else if (dialogResult == 2)
                {
                    screens["Config_Score Mode"].Options[0].OptionSelected = 42;
                }
            }
        }

        /// <summary>
        /// Runs one menu action. It returns false only when a match cannot start because a side has
        /// no players; a blocked trial move still returns true.
        /// </summary>
        bool DoAction(GameOption.Actions action, string actionDescription)
        {
            switch (action)
            {
                case GameOption.Actions.GoToMenuScreenLayout:
                    if (Guide.IsTrialMode)
                        switch (szCurrentScreen)
                        {
                            case "Config_Versus Mode":
                                // In trial mode, leaving the versus settings for "Controllers
                                // Config" with more than 15 points to win shows a message and
                                // stays on the current layout. That means an option value above 2,
                                // since (2 + 1) × 5 = 15.
                                if ((screens[szCurrentScreen].Options[6].OptionSelected > 2) && (actionDescription == "Controllers Config"))
                                {
                                    game.TextMessage = Resources.Trial_MaxVersusPoints;
                                    game.Operations.Add(Game1.OperationType.ShowMessage);
                                    return true;
                                }
                                break;
                            default:
                                break;
                        }
                    
                    szCurrentScreen = actionDescription;

                    // Entering "Press Start" forgets the main player. Entering score mode without
                    // a signed-in main player queues a message and a sign-in request but still
                    // enters the layout, where Update sends the menu back to "Play".
                    switch (szCurrentScreen)
                    {
                        case "Press Start":
                            mainPlayerIndex = null;
                            break;
                        case "Config_Score Mode":
                            if (Gamer.SignedInGamers[mainPlayerIndex.Value] == null)
                            {
                                game.TextMessage = Resources.ScoreMode_SignIn;
                                game.Operations.Add(Game1.OperationType.ShowMessage);
                                game.Operations.Add(Game1.OperationType.SignInMainPlayer);
                            }
                            break;
                    }
                    // Any help page request is turned into the page last viewed; for example,
                    // "Help_1" becomes "Help_2" when HelpIndex is 2.
                    if (szCurrentScreen.Contains("Help_"))
                        szCurrentScreen = "Help_" + HelpIndex;


                    break;
                // Reads the mode from option 0 of "Play" (0 Score, 1 Versus, 2 Practice) and
                // copies that mode's layout values into MatchConfig and StageConfig before posting
                // the game-screen message.
                case GameOption.Actions.PlayGame:
                    game.IsTrial = Guide.IsTrialMode;
                    // Lookup tables from option index to enum value, shared by the modes below.
                    BallSpeeds[] ballspeeds = { BallSpeeds.Slow, BallSpeeds.Medium, BallSpeeds.Fast };
                    BallAngleType[] angletypes = { BallAngleType.Low, BallAngleType.Medium, BallAngleType.High };
                    EnergyChargeSpeed[] chargespeeds = { EnergyChargeSpeed.None, EnergyChargeSpeed.Slow, EnergyChargeSpeed.Medium, EnergyChargeSpeed.Fast };
                    switch (screens["Play"].OptionSelected)
                    {
                        case 0:
                            // Score mode needs at least one left player. It uses its own indices
                            // (0 level, 1 paddle type, 2 scenario) instead of ConfigCommon.
                            if (game.LeftPlayers.Count < 1)
                            {
                                game.TextMessage = Resources.ScorePracticeMode_requisites;
                                game.Operations.Add(Game1.OperationType.ShowMessage);
                                return false;
                            }
                            else
                            {
                                game.MatchConfig.Mode = Game1.MatchConfiguration.GameMode.Score;
                                game.MatchConfig.Level = screens["Config_Score Mode"].Options[0].OptionSelected;
                                game.MatchConfig.PaddlesSize[(int)Game1.MatchConfiguration.PaddlesPosition.Player1] = (screens["Config_Score Mode"].Options[1].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens["Config_Score Mode"].Options[1].OptionSelected == (int)PaddlesConfigType.DoubleLarge) ? PaddleSizes.Large : PaddleSizes.Short;
                                game.MatchConfig.PaddlesSize[(int)Game1.MatchConfiguration.PaddlesPosition.Player2] = (screens["Config_Score Mode"].Options[1].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens["Config_Score Mode"].Options[1].OptionSelected == (int)PaddlesConfigType.DoubleLarge) ? PaddleSizes.Large : PaddleSizes.Short;
                                game.MatchConfig.PaddlesNumber[0] = screens["Config_Score Mode"].Options[1].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens["Config_Score Mode"].Options[1].OptionSelected == (int)PaddlesConfigType.SingleShort ? 1 : 2;
                                game.MatchConfig.PaddlesController[0] = game.LeftPlayers[0];
                                game.MatchConfig.PaddlesController[1] = game.LeftPlayers.Count > 1 ? game.LeftPlayers[1] : game.LeftPlayers[0];
                                Background3DType[] scenarios = { Background3DType.StarshipCorridor, Background3DType.TurboSphere, default(Background3DType) };
                                game.MatchConfig.Scenario = scenarios[screens["Config_Score Mode"].Options[2].OptionSelected];
                                // The message list is shared under Game1.mutexMessages, so every
                                // add is wrapped in WaitOne and ReleaseMutex.
                                Game1.mutexMessages.WaitOne(); game.Messages.Add(new Game1.Message(Game1.Message.MessageType.GameScreen, null)); Game1.mutexMessages.ReleaseMutex();
                            }
                            break;
                        case 1:
                            game.MatchConfig.Mode = Game1.MatchConfiguration.GameMode.Versus;
                            // Versus needs at least one player on each side. The right side
                            // mirrors the left: paddle 3 is driven by the first right player, and
                            // paddle 2 by the second or again by the first.
                            if ((game.LeftPlayers.Count < 1) || (game.RightPlayers.Count < 1))
                            {
                                game.TextMessage = Resources.VersusMode_requisites;
                                game.Operations.Add(Game1.OperationType.ShowMessage);
                                return false;
                            }
                            else
                            {
                                ConfigCommon("Config_Versus Mode");
                                game.MatchConfig.PaddlesSize[(int)Game1.MatchConfiguration.PaddlesPosition.Player3] = (screens["Config_Versus Mode"].Options[2].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens["Config_Versus Mode"].Options[2].OptionSelected == (int)PaddlesConfigType.DoubleLarge) ? PaddleSizes.Large : PaddleSizes.Short;
                                game.MatchConfig.PaddlesSize[(int)Game1.MatchConfiguration.PaddlesPosition.Player4] = (screens["Config_Versus Mode"].Options[2].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens["Config_Versus Mode"].Options[2].OptionSelected == (int)PaddlesConfigType.DoubleLarge) ? PaddleSizes.Large : PaddleSizes.Short;
                                game.MatchConfig.PaddlesNumber[1] = screens["Config_Versus Mode"].Options[2].OptionSelected == (int)PaddlesConfigType.SingleLarge || screens["Config_Versus Mode"].Options[2].OptionSelected == (int)PaddlesConfigType.SingleShort ? 1 : 2;
                                game.MatchConfig.PaddlesController[3] = game.RightPlayers[0];
                                game.MatchConfig.PaddlesController[2] = game.RightPlayers.Count > 1 ? game.RightPlayers[1] : game.RightPlayers[0];
                                // The versus layout's options 3 to 7 hold the right energy speed,
                                // ball speed, ball angle, points to win and serve side.
                                game.StageConfig.EnergyChargeSpeeds[1] = chargespeeds[screens["Config_Versus Mode"].Options[3].OptionSelected];

                                game.StageConfig.BallSpeed = ballspeeds[screens["Config_Versus Mode"].Options[4].OptionSelected];
                                game.StageConfig.BallAngle = angletypes[screens["Config_Versus Mode"].Options[5].OptionSelected];

                                // Points to win: value 0 gives 5, value 3 gives 20.
                                game.MatchConfig.PointsToWin = (screens["Config_Versus Mode"].Options[6].OptionSelected + 1) * 5;
                                
                                ServeType[] serves = { ServeType.Left, ServeType.Right, ServeType.Random };
                                game.MatchConfig.Serve = serves[screens["Config_Versus Mode"].Options[7].OptionSelected];

                                Game1.mutexMessages.WaitOne(); game.Messages.Add(new Game1.Message(Game1.Message.MessageType.GameScreen, null)); Game1.mutexMessages.ReleaseMutex();
                            }
                            break;
                        case 2:
                            game.MatchConfig.Mode = Game1.MatchConfiguration.GameMode.Practice;
                            if (game.LeftPlayers.Count < 1)
                            {
                                game.TextMessage = Resources.ScorePracticeMode_requisites;
                                game.Operations.Add(Game1.OperationType.ShowMessage);
                                return false;
                            }
                            else
                            {
                                // Practice reuses ConfigCommon, then reads the ball, wall and
                                // right-side energy settings from options 2 to 7. Wall probability
                                // and period scale like the sideband ones; for example, values 2
                                // and 5 give 10 and 300.
                                ConfigCommon("Config_Practice Mode");
                                game.StageConfig.BallSpeed = ballspeeds[screens["Config_Practice Mode"].Options[2].OptionSelected];
                                game.StageConfig.BallAngle = angletypes[screens["Config_Practice Mode"].Options[3].OptionSelected];
                                game.StageConfig.WallType = screens["Config_Practice Mode"].Options[4].OptionSelected > 0 ? WallTypes.Move : WallTypes.Fixed;
                                game.StageConfig.WallProbability = screens["Config_Practice Mode"].Options[4].OptionSelected * 5;
                                game.StageConfig.WallPeriod = screens["Config_Practice Mode"].Options[5].OptionSelected*60;
                                WallSpeeds[] wallspeeds = { WallSpeeds.Slow, WallSpeeds.Medium, WallSpeeds.Fast };
                                game.StageConfig.WallSpeed=wallspeeds[screens["Config_Practice Mode"].Options[6].OptionSelected];
                                game.StageConfig.EnergyChargeSpeeds[1] = chargespeeds[screens["Config_Practice Mode"].Options[7].OptionSelected];
                                Game1.mutexMessages.WaitOne(); game.Messages.Add(new Game1.Message(Game1.Message.MessageType.GameScreen, null)); Game1.mutexMessages.ReleaseMutex();
                            }
                            break;
                    }
                    break;
                // Exit posts an Exit message under the same mutex as the game-screen message.
                case GameOption.Actions.Exit: Game1.mutexMessages.WaitOne(); game.Messages.Add(new Game1.Message(Game1.Message.MessageType.Exit, null)); Game1.mutexMessages.ReleaseMutex(); break;
            }

            return true;
        }
    }
}

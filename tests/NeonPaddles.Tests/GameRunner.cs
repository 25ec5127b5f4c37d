// Test helper: runs the real Game1 on a thread of its own, with its storage in a fresh folder, and
// plugs in virtual SDL gamepads to press its buttons (shared/INPUT.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Neon_Paddles;
using Neon_Paddles.Gameplay;
using Neon_Paddles.Screens;
using Xunit;

namespace NeonPaddles.Tests
{
    public sealed class GameRunner
    {
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport("libSDL2-2.0.so.0")] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport("libSDL2-2.0.so.0")] static extern byte SDL_JoystickGetButton(IntPtr joystick, int button);
        [DllImport("libSDL2-2.0.so.0")] static extern short SDL_JoystickGetAxis(IntPtr joystick, int axis);

        public const int A = 0, B = 1, X = 2, Y = 3, Back = 4, StartButton = 6, LeftShoulder = 9, RightShoulder = 10,
            DPadUp = 11, DPadDown = 12, DPadLeft = 13, DPadRight = 14;
        public const int LeftX = 0, LeftY = 1, RightY = 3, LeftTrigger = 4, RightTrigger = 5;

        // MonoGame cannot start a second game in one process, so every test shares this one.
        static GameRunner shared;
        readonly List<IntPtr> pads = new List<IntPtr>();
        Exception failure;

        public Game1 Game { get; private set; }
        public bool Ended { get; private set; }
        public string Storage { get; private set; }

        GameRunner()
        {
            Storage = Directory.CreateTempSubdirectory("storage").FullName;
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", Storage);

            Thread thread = new Thread(() =>
            {
                try
                {
                    Game = new Game1();
                    Game.Run();
                    Ended = true;
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.IsBackground = true;
            thread.Start();
            WaitUntil(() => Game != null && Game.Config != null, "the game to initialise");
        }

        /// <summary>
        /// The running game, sent back to the Press Start screen with no main player.
        /// </summary>
        public static GameRunner Start()
        {
            if (shared == null)
            {
                shared = new GameRunner();
            }
            shared.WaitUntil(() => shared.Game.MaincontentLoaded && !Microsoft.Xna.Framework.GamerServices.Guide.IsVisible, "the content and no open box");
            MenuScreen.mainPlayerIndex = null;
            Game1.mutexMessages.WaitOne();
            shared.Game.Messages.Add(new Game1.Message(Game1.Message.MessageType.MenuScreen, "Press Start"));
            Game1.mutexMessages.ReleaseMutex();
            shared.WaitUntil(() => shared.Menu == "Press Start", "the Press Start screen");
            return shared;
        }

        /// <summary>
        /// The virtual gamepad for that player, plugged in the first time it is asked for.
        /// </summary>
        public IntPtr Pad(PlayerIndex player)
        {
            while (pads.Count <= (int)player)
            {
                pads.Add(AttachPad());
            }
            return pads[(int)player];
        }

        /// <summary>
        /// Plugs in a virtual gamepad; each one takes the next PlayerIndex.
        /// </summary>
        IntPtr AttachPad()
        {
            int index = SDL_JoystickAttachVirtual(1, 6, 15, 0);
            IntPtr pad = SDL_JoystickOpen(index);
            Thread.Sleep(300);
            return pad;
        }

        public void Hold(IntPtr pad, int button, bool down)
        {
            SDL_JoystickSetVirtualButton(pad, button, (byte)(down ? 1 : 0));
            Read(() => SDL_JoystickGetButton(pad, button) == (down ? 1 : 0));
        }

        public void Press(IntPtr pad, int button)
        {
            Hold(pad, button, true);
            Hold(pad, button, false);
        }

        /// <summary>
        /// Waits until the game's event loop has read the pad's new state, so a slow frame cannot
        /// miss a press: the pad only changes for the game when its loop pumps SDL's events.
        /// </summary>
        void Read(Func<bool> read)
        {
            Thread.Sleep(150);
            WaitUntil(() => read() || Ended, "the game to read the pad", 5);
        }

        /// <summary>
        /// Pushes a stick or trigger axis all the way and lets it go.
        /// </summary>
        public void Push(IntPtr pad, int axis, short value)
        {
            Axis(pad, axis, value);
            Axis(pad, axis, 0);
        }

        /// <summary>
        /// Makes pad One the main player and opens the Main menu.
        /// </summary>
        public IntPtr ToMain()
        {
            IntPtr pad = Pad(PlayerIndex.One);
            Press(pad, StartButton);
            WaitUntil(() => Menu == "Main", "the Main menu");
            return pad;
        }

        /// <summary>
        /// Moves the open menu's selection to that option and picks it with A.
        /// </summary>
        public void Pick(IntPtr pad, int option)
        {
            var layout = Game.MenuScreens[Menu];
            while (layout.OptionSelected != option)
            {
                Press(pad, DPadDown);
            }
            Press(pad, A);
        }

        /// <summary>
        /// From the Main menu, with no players chosen, opens the controllers screen of Versus mode.
        /// </summary>
        public void OpenVersusControllers(IntPtr pad)
        {
            Game.LeftPlayers.Clear();
            Game.RightPlayers.Clear();
            Pick(pad, 0);
            WaitUntil(() => Menu == "Play", "the Play menu");
            Pick(pad, 1);
            WaitUntil(() => Menu == "Config_Versus Mode", "the Versus configuration");
            Pick(pad, 18);
            WaitUntil(() => Menu == "Controllers Config", "the controllers");
        }

        /// <summary>
        /// From the Main menu, with pad One as the only player, opens the Practice configuration.
        /// </summary>
        public void OpenPractice(IntPtr pad)
        {
            Game.LeftPlayers.Clear();
            Game.RightPlayers.Clear();
            Pick(pad, 0);
            WaitUntil(() => Menu == "Play", "the Play menu");
            Pick(pad, 2);
            WaitUntil(() => Menu == "Config_Practice Mode", "the Practice configuration");
        }

        /// <summary>
        /// From the controllers screen, starts the match and waits for its first serve.
        /// </summary>
        public void StartMatch(IntPtr pad)
        {
            WaitUntil(() => Menu == "Controllers Config", "the controllers");
            Press(pad, A);
            WaitUntil(() => Screen<GameScreen>() != null && MatchState == "Start", "the match");
        }

        /// <summary>
        /// The match screen's state, such as Start or Playing.
        /// </summary>
        public string MatchState
        {
            get { return Field(Screen<GameScreen>(), "state").ToString(); }
        }

        /// <summary>
        /// Presses A on the serving pad until the match is being played.
        /// </summary>
        public void Serve(IntPtr pad)
        {
            WaitUntil(() =>
            {
                if (MatchState == "Start")
                {
                    Press(pad, A);
                }
                return MatchState == "Playing";
            }, "play to begin");
        }

        /// <summary>
        /// Steers that paddle after the ball (or away from it) with the pad's left stick until the condition holds.
        /// </summary>
        public void Follow(IntPtr pad, Paddle paddle, Func<bool> condition, string what, bool away = false)
        {
            WaitUntil(() =>
            {
                Ball ball = (Ball)Field(Screen<GameScreen>(), "ball");
                float gap = paddle.Collisions[0].Area.Center.Y - (ball.Position.Y + ball.Size.Y / 2);
                SDL_JoystickSetVirtualAxis(pad, LeftY, (short)Math.Clamp((away ? gap : -gap) * 200, -32768, 32767));
                return condition();
            }, what, 120);
            Axis(pad, LeftY, 0);
        }

        public void Axis(IntPtr pad, int axis, short value)
        {
            SDL_JoystickSetVirtualAxis(pad, axis, value);
            Read(() => SDL_JoystickGetAxis(pad, axis) == value);
        }

        public void WaitUntil(Func<bool> condition, string what, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                Assert.True(failure == null, "the game failed: " + failure);
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                    // The game thread may be changing what the condition reads.
                }
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The menu layout the menu screen shows, or null when no menu is up.
        /// </summary>
        public string Menu
        {
            get
            {
                MenuScreen menu = Game.Components.OfType<MenuScreen>().FirstOrDefault();
                return menu == null ? null : (string)typeof(MenuScreen).GetField("szCurrentScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            }
        }

        public T Screen<T>() where T : class
        {
            return Game.Components.OfType<T>().FirstOrDefault();
        }

        public object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}

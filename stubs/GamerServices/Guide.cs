// Stand-in for the console's Guide (Microsoft.Xna.Framework.GamerServices), which MonoGame lacks.
// Message boxes, the sign-in pane and the marketplace pane are written to the console and answered
// with a gamepad: up/down or left/right move the focus, A picks, B or Back cancels. A button counts
// when it is let go, so the press that closes a box does not reach the game as well.
// The store stand-in never unlocks: IsTrialMode answers trial in every run of the program.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning
    }

    public static class Guide
    {
        static bool isTrialMode = true;

        static GuideResult open;
        static string[] choices;
        static int focus;
        static PlayerIndex? owner;
        static readonly GamePadState[] previous = new GamePadState[4];
        static readonly Buttons[] armed = new Buttons[4];

        public static bool IsVisible
        {
            get { return open != null; }
        }

        public static bool IsTrialMode
        {
            get { return isTrialMode; }
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[{0}] {1}{2}{3}", icon, title.Trim(), Environment.NewLine, text);
            return Open(player, buttons.ToArray(), focusButton, callback, state);
        }

        /// <summary>
        /// The index of the button picked, or null when the box was cancelled.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideResult)result).Value;
        }

        /// <summary>
        /// Any pad that picks "Sign in" is signed in under the desktop user's name.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Sign in as {0}: press A on a controller, B to cancel.", Environment.UserName);
            Open(null, new[] { "Sign in" }, 0, EndSignIn, null);
        }

        static void EndSignIn(IAsyncResult result)
        {
            GuideResult signIn = (GuideResult)result;
            if (signIn.Value != null)
            {
                SignedInGamer.SignIn(signIn.Pad);
            }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: nothing can be bought here, the game stays a trial.");
            Open(player, new[] { "Back" }, 0, null, null);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(callback, state);
        }

        /// <summary>
        /// The desktop has one storage device, so the selector completes at once, as the console's
        /// does when there is nothing to choose.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult(callback, state);
            result.Complete(new StorageDevice());
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideResult)result).Value;
        }

        static IAsyncResult Open(PlayerIndex? pad, string[] buttons, int focusButton, AsyncCallback callback, object state)
        {
            if (open != null)
            {
                throw new InvalidOperationException("The Guide is already visible.");
            }

            choices = buttons;
            focus = focusButton;
            owner = pad;
            for (int i = 0; i < previous.Length; ++i)
            {
                previous[i] = GamePad.GetState((PlayerIndex)i);
                armed[i] = 0;
            }

            open = new GuideResult(callback, state);
            ShowFocus();
            return open;
        }

        static void ShowFocus()
        {
            Console.WriteLine(string.Join("  ", choices.Select((name, i) => i == focus ? "> " + name + " <" : name)));
        }

        /// <summary>
        /// Reads the pads for the box or pane that is open. GamerServicesComponent calls it each frame.
        /// </summary>
        internal static void Update()
        {
            for (int i = 0; i < previous.Length && open != null; ++i)
            {
                GamePadState now = GamePad.GetState((PlayerIndex)i);
                Buttons released = 0;
                foreach (Buttons button in new[] { Buttons.A, Buttons.B, Buttons.Back, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight })
                {
                    if (now.IsButtonDown(button) && previous[i].IsButtonUp(button))
                    {
                        armed[i] |= button;
                    }
                    else if (now.IsButtonUp(button) && (armed[i] & button) != 0)
                    {
                        armed[i] &= ~button;
                        released |= button;
                    }
                }
                previous[i] = now;

                if (owner.HasValue && owner.Value != (PlayerIndex)i)
                {
                    continue;
                }

                if ((released & Buttons.A) != 0)
                {
                    Close(focus, (PlayerIndex)i);
                }
                else if ((released & (Buttons.B | Buttons.Back)) != 0)
                {
                    Close(null, (PlayerIndex)i);
                }
                else if ((released & (Buttons.DPadDown | Buttons.DPadRight)) != 0)
                {
                    focus = (focus + 1) % choices.Length;
                    ShowFocus();
                }
                else if ((released & (Buttons.DPadUp | Buttons.DPadLeft)) != 0)
                {
                    focus = (focus + choices.Length - 1) % choices.Length;
                    ShowFocus();
                }
            }
        }

        static void Close(int? choice, PlayerIndex pad)
        {
            GuideResult result = open;
            open = null;
            Console.WriteLine(choice.HasValue ? "Picked: " + choices[choice.Value] : "Cancelled");
            result.Pad = pad;
            result.Complete(choice);
        }
    }
}

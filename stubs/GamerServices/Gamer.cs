// Stand-in for the console's gamer profiles (Microsoft.Xna.Framework.GamerServices), which MonoGame
// lacks. A pad signed in through Guide.ShowSignIn gets a gamer named after the desktop user; a
// signed-in pad that is unplugged signs out.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }
    }

    /// <summary>
    /// Only the PlayerIndex indexer is here, unlike XNA's SignedInGamerCollection, which is also a
    /// gamer collection that can be counted and enumerated.
    /// </summary>
    public sealed class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        /// <summary>
        /// The gamer signed in on that pad, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
            internal set { gamers[(int)index] = value; }
        }
    }

    /// <summary>
    /// Carries only the pad index and gamertag, unlike XNA's SignedInGamer, which also offers
    /// profile, privilege and presence members.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        SignedInGamer(PlayerIndex index, string gamertag)
        {
            PlayerIndex = index;
            Gamertag = gamertag;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        internal static void SignIn(PlayerIndex index)
        {
            if (SignedInGamers[index] != null)
            {
                return;
            }

            SignedInGamer gamer = new SignedInGamer(index, Environment.UserName);
            SignedInGamers[index] = gamer;
            Console.WriteLine("{0} signed in on controller {1}.", gamer.Gamertag, index);
            if (SignedIn != null)
            {
                SignedIn(null, new SignedInEventArgs(gamer));
            }
        }

        internal static void SignOut(PlayerIndex index)
        {
            SignedInGamer gamer = SignedInGamers[index];
            SignedInGamers[index] = null;
            Console.WriteLine("{0} signed out from controller {1}.", gamer.Gamertag, index);
            if (SignedOut != null)
            {
                SignedOut(null, new SignedOutEventArgs(gamer));
            }
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }
}

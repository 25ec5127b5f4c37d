using Microsoft.Xna.Framework;
using System.Globalization;

namespace Neon_Paddles
{
    public static class AuxFunc
    {
        /// <summary>
        /// Gets the name of the system language.
        /// </summary>
        /// <returns></returns>
        public static string GetSystemLanguageName()
        {
            // The low byte of an LCID is the primary language ID, so every Spanish regional
            // variant maps to the same token.
            string token;

            switch (CultureInfo.CurrentUICulture.LCID & 0xFF)
            {
                // 10 (0x0A) is the Windows primary language ID for Spanish.
                case 10:
                    token = "es";//Idioma español.
                    break;
                default:
                    token = "en";//Idioma por defecto inglés.
                    break;
            }
            return token;
        }

        /// <summary>
        /// Changes the playerIndex to a integer
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public static int PlayerIndexToNum(PlayerIndex index)
        {
            int playerNumber;

            // Any value outside One to Four yields -1, so callers must check for it before using
            // the result as an array index.
            if (index == PlayerIndex.One)
                playerNumber = 0;
            else if (index == PlayerIndex.Two)
                playerNumber = 1;
            else if (index == PlayerIndex.Three)
                playerNumber = 2;
            else if (index == PlayerIndex.Four)
                playerNumber = 3;
            else
                playerNumber = -1;
            return playerNumber;
        }
    }
}

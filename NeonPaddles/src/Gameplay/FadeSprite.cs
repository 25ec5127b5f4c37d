/*
 * Draws a texture stretched over a fixed rectangle with an alpha that moves by a fixed step on
 * every Update until it equals the target, after which the sprite reports itself no longer alive.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Neon_Paddles.Gameplay
{
    public class FadeSprite
    {
        private Texture2D sprite;
        private Rectangle Area;
        private int alpha;
        private int alphaTo;
        private int alphaInc;


        public bool IsAlive
        { get; private set;}


        public FadeSprite(Texture2D sprite, Rectangle area, int alpha_from, int alpha_to, int alpha_increment)
        {
            this.sprite = sprite;
            this.Area = area;
            this.alpha = alpha_from;
            this.alphaTo = alpha_to;
            this.alphaInc = alpha_increment;

            this.IsAlive = true;
        }

        //returns wthether is still alive or not, can be used to stop processing
        public bool Update()
        {
            // Once dead, further calls leave alpha unchanged.
            if (!IsAlive)
            {
                return IsAlive;
            }

            alpha += alphaInc;
            
            // Only exact equality ends the fade, so the step must divide the distance evenly: from
            // 0 to 255 a step of 5 or 15 ends, while a step of 2 passes 255 and keeps running.
            if(alpha == alphaTo)
            {
                IsAlive = false;
            }

            return IsAlive;
        }

        public void Draw(SpriteBatch spritebatch)
        {
            // The draw colour is white carrying the current alpha.
            spritebatch.Draw(sprite, Area, new Color(Color.White, (byte)alpha));
        }
    }
}

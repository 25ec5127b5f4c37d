/*
 * Animates one sprite. It waits a number of frames, then over numFramesAppear frames moves its
 * alpha and scale in equal steps from the start values to the targets. It then plays the optional
 * cue once, holds for numFramesHold frames and reports finished. Update is meant to run once per
 * frame before Draw, and Draw shows nothing while the delay is still counting down.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace Neon_Paddles
{
    public class FaddingPoster
    {
        Vector2 position;
        float scale;
        float alpha;
        float scaleTo;
        float scaleIncrement;
        float alphaIncrement;
        int alphaTo;
        int numFramesToBegin;
        int numFramesAppear;
        int numFramesHold;
        int iterationCount;

        bool bFinish;
        bool bSoundPlayed;

        Texture2D sprite;
        Cue sound;

        public FaddingPoster(Vector2 position, float scaleFrom, float scaleTo, int alphaFrom, int alphaTo, int numFramesToBegin, int numFramesAppear, int numFramesHold, Texture2D sprite, Cue sound)
        {
            this.position = position;
            this.scale = scaleFrom;
            this.scaleTo = scaleTo;
            this.alpha = alphaFrom;
            this.alphaTo = alphaTo;
            this.numFramesToBegin = numFramesToBegin;
            this.numFramesAppear = numFramesAppear;
            this.numFramesHold = numFramesHold;

            this.sprite = sprite;
            this.sound = sound;

            // Per-frame steps of the linear ramp; for example scale 0.5 to 1.5 over 20 frames
            // gives 0.05 per frame, and alpha 0 to 255 over 10 frames gives 25.5, which the float
            // cast keeps instead of truncating to 25.
            scaleIncrement = (scaleTo - scaleFrom) / numFramesAppear;
            alphaIncrement = (float)(alphaTo - alphaFrom) / numFramesAppear;
        }

        public bool IsFinished
        {
            get { return bFinish; }
        }

        public Texture2D Sprite
        {
            get { return sprite; }
        }

        public void Update()
        {

            // The delay is decremented before it is checked, so numFramesToBegin of 3 returns
            // early on the first two calls and takes the first ramp step on the third; 0 ramps on
            // the very first call.
            if (numFramesToBegin > 0)
            {
                --numFramesToBegin;
            }

            if (numFramesToBegin > 0)
            {
                return;
            }


            if (iterationCount < numFramesAppear)
            {
                alpha += alphaIncrement;
                scale += scaleIncrement;
                ++iterationCount;
            }

            else
            {
                if (!bSoundPlayed && sound != null)
                {
                    bSoundPlayed = true;
                    sound.Play();
                }

                // Snapping to the exact targets removes any drift left by adding float increments.
                alpha = alphaTo;
                scale = scaleTo;



                // Hold of 0 or 1 finishes on the first frame after the ramp; a hold of N finishes
                // on the Nth.
                if (numFramesHold > 0)
                {
                    --numFramesHold;
                }

                if (numFramesHold < 1)
                {
                    bFinish = true;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (numFramesToBegin <= 0)
            {
                // The origin is half the texture size (the shift halves width and height), so
                // position is the sprite's centre and scaling grows around it; alpha is truncated
                // to a byte.
                spriteBatch.Draw(sprite, position, null, new Color((byte)255, (byte)255, (byte)255, (byte)alpha), 0f, new Vector2(sprite.Width >> 1, sprite.Height >> 1), scale, SpriteEffects.None, 0f);
            }
        }
    }
}

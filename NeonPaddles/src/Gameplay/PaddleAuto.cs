/*
 * A computer paddle placed at x=940 and centred on y=540. Depending on Type, it either stays put
 * or moves vertically and bounces between the top and bottom of the screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Neon_Paddles.Screens;

namespace Neon_Paddles.Gameplay
{
    public class PaddleAuto : Paddle
    {
        private const float SpeedValue = 10;

        public PaddleAutoType Type { get; set; }

        /// <summary>
        /// This is the signed step per frame, where a negative value moves the paddle up the
        /// screen. The constructor picks upward for 6 of the 10 values of Next(10).
        /// </summary>
        private float Speed = SpeedValue;

        public PaddleAuto(Texture2D sprite, Texture2D spriteAura, PaddleAutoType type)
        {
            this.sprite = sprite;
            this.spriteAura = spriteAura;
            Type = type;
            Energy = new PaddleEnergy();
            AuraAlpha = GameScreen.AuraAlphaBase;
            position = new Vector2(940, 540 - (sprite.Height >> 1));

            // Left and Right cover the outer quarters of the width; Up and Down are strips
            // Ball.CollisionSize high at the top and bottom.
            Collisions.Add(new Collision(Collision.CollisionType.Left, new Rectangle((int)position.X, (int)position.Y, sprite.Width >> 2, sprite.Height), new Point(0, 0)));
            Collisions.Add(new Collision(Collision.CollisionType.Right, new Rectangle((int)position.X, (int)position.Y, sprite.Width >> 2, sprite.Height), new Point(sprite.Width - (sprite.Width >> 2), 0)));
            Collisions.Add(new Collision(Collision.CollisionType.Up, new Rectangle((int)position.X, (int)position.Y, sprite.Width, Ball.CollisionSize), new Point(0, 0)));
            Collisions.Add(new Collision(Collision.CollisionType.Down, new Rectangle((int)position.X, (int)position.Y, sprite.Width, Ball.CollisionSize), new Point(0, sprite.Height - Ball.CollisionSize)));
            Paddle.AdjustCollision(position, Collisions);

            if (Game1.RandomNumber.Next(10) < 6)
                Speed = -Speed;
        }

        /// <summary>
        /// The step count comes from the constant speed, so the current sign doesn't matter; factor
        /// 2.5 gives 4 steps of 2.5 each.
        /// </summary>
        public override int GetIterations(float factor)
        {
            if (AuraAlpha > GameScreen.AuraAlphaBase)
                AuraAlpha -= GameScreen.AuraAlphaDec;
            return Math.Abs((int)(SpeedValue / factor));
        }

        public override void Update(int iterations)
        {
            if (Type == PaddleAutoType.Move)
                position.Y += Speed / iterations;
            // Position isn't clamped, so the paddle may pass an edge by up to one step before the
            // reversed speed brings it back.
            if (position.Y < 0 || position.Y > Game1.ScreenSizeHeight - sprite.Height)
                Speed = -Speed;
            Paddle.AdjustCollision(position, Collisions);
        }
    }
}

/*
 * Moves a paddle vertically from one thumbstick of its player's pad and keeps three collision
 * boxes in step with it. These are a full-height box tagged Right for paddles 0 and 1 and Left for
 * 2 and 3, plus quarter-height top and bottom boxes. GetIterations polls input, fades the aura
 * towards its base alpha and returns how many sub-steps the move is split into. Update then moves
 * by one share of the stick-derived distance, clamps to the screen and realigns the boxes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Neon_Paddles.Screens;

namespace Neon_Paddles.Gameplay
{
    public class Paddle
    {
        protected const int PaddleAuraOffset = 120;
        private const float SpeedScale = 50f;

        /// <summary>
        /// 0 selects the left stick, 1 the right, as an index into InputData.StickValue.
        /// </summary>
        private int stick;

        // can have multiple buttons pressed (up to 32 different inputs)
        public Input PaddleInput
        {
            get { return _input;  }
        }
        private Input _input = new Input();

        public PlayerIndex PlayerIndex
        { get; private set; }
        /// <summary>
        /// Holds the previous poll's mask, copied just before each new poll; AddLastInputState can
        /// OR extra bits into it.
        /// </summary>
        public uint LastInputState
        { get; private set; }
        
        protected Texture2D sprite;
        protected Texture2D spriteAura;
        public List<Collision> Collisions
        {
            get { return _collisions; }
        }
        private List<Collision> _collisions = new List<Collision>();
        public byte AuraAlpha
        { get; set; }


        protected Vector2 position;


        protected Paddle()
        {
        }

        public Paddle(Texture2D sprite, Texture2D spriteAura, PlayerIndex playerindex, bool leftStick, int PaddleNumber, PaddleEnergy energy)
        {
            this.sprite = sprite;
            this.spriteAura = spriteAura;
            AuraAlpha = GameScreen.AuraAlphaBase;
            this.PlayerIndex = playerindex;
            if (leftStick)
            {
                this.stick = 0;
            }
            else
            {
                this.stick = 1;
            }

            this.Energy = energy;

            // Indexed by PaddleNumber, so it must be 0 to 3; the paddle starts vertically centred.
            int[] startXPosition = new int[] { 80, 400, 1480, 1800 };

            this.position = new Vector2(startXPosition[PaddleNumber], Game1.ScreenSizeHeight / 2 - this.sprite.Height / 2);

            Collisions.Add(new Collision((PaddleNumber < 2 ? Collision.CollisionType.Right : Collision.CollisionType.Left), new Rectangle((int)position.X, (int)position.Y, sprite.Width, sprite.Height), new Point(0,0)));
            Collisions.Add(new Collision(Collision.CollisionType.Up, new Rectangle((int)position.X, (int)position.Y, sprite.Width, sprite.Height / 4), new Point(0, 0)));
            // The bottom box is offset down by height minus a quarter: a 200-pixel sprite gives
            // offset 150 and a box 50 high.
            Collisions.Add(new Collision(Collision.CollisionType.Down, new Rectangle((int)position.X, (int)position.Y, sprite.Width, sprite.Height / 4), new Point(0,sprite.Height - sprite.Height/4)));
            // All boxes were built at the paddle position; realigning through their offsets moves
            // the bottom box into place.
            AdjustCollision(position, Collisions);
        }

    
        public Input.InputData UpdateInputState()
        {
            // Copied before polling, because GetState resets and refills the same InputData
            // object.
            LastInputState = PaddleInput.State.InputState;            
            return PaddleInput.GetState(PlayerIndex);
        }

        public class PaddleEnergy
        {
            public int Value
            { get; set; }
        }

        public PaddleEnergy Energy
        { get; protected set; }

        public virtual int GetIterations(float factor)
        {
            // The aura drops by AuraAlphaDec per call while it is above AuraAlphaBase.
            if (AuraAlpha > GameScreen.AuraAlphaBase)
            {
                AuraAlpha = (byte)(AuraAlpha - GameScreen.AuraAlphaDec);
            }

            UpdateInputState();

            // Example: stick 0.8 with factor 10 gives |0.8 × 50 / 10| = 4 iterations; a neutral
            // stick gives 0.
            return Math.Abs((int)(PaddleInput.State.StickValue[stick] * SpeedScale / factor)); 
        }

        public virtual void Update(int iterations)
        {     

            // Subtracted because stick up is positive while screen Y grows downward; each call
            // moves StickValue × 50 / iterations pixels, so running Update iterations times covers
            // the whole step.
            position.Y -= PaddleInput.State.StickValue[stick] * SpeedScale / iterations;
            // Clamps Y to 0 through ScreenSizeHeight minus the sprite height so the paddle stays
            // fully on screen.
            if (position.Y < 0)
            {
                position.Y = 0;
            }
            else if (position.Y > Game1.ScreenSizeHeight - sprite.Height)
            {
                position.Y = Game1.ScreenSizeHeight - sprite.Height;
            }
            AdjustCollision(position, Collisions);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(sprite, position, Color.White);
        }

        public void DrawAura(SpriteBatch spritebatch)
        {      
            // The aura extends PaddleAuraOffset (120) pixels beyond each side of the sprite, hence
            // the 240 added to width and height.
            spritebatch.Draw(spriteAura, new Rectangle((int)position.X - PaddleAuraOffset, (int)position.Y - PaddleAuraOffset, 240 + sprite.Width, 240 + sprite.Height), new Color(Color.White, AuraAlpha));
        }

        /// <summary>
        /// Only X and Y of each box move, to position plus offset; sizes stay. Rectangle is a
        /// struct, so it is copied, edited and written back through the Area setter.
        /// </summary>
        public static void AdjustCollision(Vector2 position, List<Collision> collisions)
        {
            foreach(Collision current  in collisions)
            {
                Rectangle area = current.Area;
                area.X = (int)position.X + current.Offset.X;
                area.Y = (int)position.Y + current.Offset.Y;
                current.Area = area;
            }
        }

        public void AddLastInputState(Input.InputState state)
        {
            LastInputState |= (uint)state;
        }
    }
}

/*
 * A sprite-drawn side piece whose Area and Collisions track Position. A Move piece oscillates
 * vertically between MoveFrom and MoveTo after random waits. A Follow piece copies another
 * Sideband's position plus a fixed offset. GetIterations gives a sub-step count from Speed, and
 * Update moves by Speed divided by the count it is passed. Paddle.AdjustCollision realigns
 * Collisions after each move.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Neon_Paddles.Gameplay
{
    public class Sideband
    {
        internal SidebandType Type { get; private set; }
        public int MoveFrom { get; set; }
        public int MoveTo { get; set; }
        public float Speed { get; set; }
        public int MoveProbability { get; set; }

        private List<Collision> _collisions = new List<Collision>();

		private int _moveperiod;
        /// <summary>
        /// Countdown of Update calls left before the next move roll. Setting MovePeriod also
        /// restarts it.
        /// </summary>
        private int movePeriodLocal;
        private Texture2D sprite;
        private Texture2D spriteEnergy;
        private bool bMoving;
        private SpriteEffects flipV;
        private Sideband _follow;
        private Point followOffset;

        public int MovePeriod
        {
            get { return _moveperiod; }
            set
            {
                _moveperiod = value;
                movePeriodLocal = _moveperiod;
            }
        }

        public List<Collision> Collisions { get { return _collisions; } }
        public Rectangle Area { get; private set; }
        internal Vector2 Position { get; private set; }

		/// <summary>
		/// Creates a new Sideband instance.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="sprite"></param>
		/// <param name="spriteEnergy"></param>
		/// <param name="area"></param>
		/// <param name="down">Flip vertical?</param>
		public Sideband(SidebandType type, Texture2D sprite, Texture2D spriteEnergy, Rectangle area, bool down)
        {
            Type = type;

            this.sprite = sprite;
            
            this.spriteEnergy = spriteEnergy;
            
            Area = area;

            Position = new Vector2(Area.X, Area.Y);

            Speed = 0;

            // Flips only how the sprite and energy overlay are drawn. Area and collisions are
            // unaffected.
            if (down)
            {
                flipV = SpriteEffects.FlipVertically;
            }
        }

        // Sets the sideband collision to the same position has the Position field.
        public void SetCollisions()
        {
            Paddle.AdjustCollision(Position, Collisions);
        }

        /// <summary>
        /// Number of sub-steps for this frame; speed 6 with factor 2 gives 3. Negative speed gives
        /// as many as positive speed.
        /// </summary>
        public int GetIterations(float factor)
        {
            return Math.Abs((int)(Speed / factor));
        }

        // Iterations should not be negative
        public void Update(int iterations)
        {
            // With 0 iterations the float division gives infinity, or NaN when Speed is 0, instead
            // of throwing.
            Single step = Speed / iterations;

            if (Type == SidebandType.Move)
            {
                if (movePeriodLocal > 0)
                {
                    movePeriodLocal--;
                }

                // At zero, a MoveProbability-percent roll starts movement; otherwise the wait
                // restarts. With MoveProbability 30, each roll has a 30% chance.
                if (!bMoving && (movePeriodLocal == 0))
                {
					if (Game1.RandomNumber.Next(100) < MoveProbability)
					{
						bMoving = true;
					}
					else
					{
						movePeriodLocal = MovePeriod;	
					}
                }

                if (bMoving)
                {
                    Position = new Vector2(Position.X, Position.Y + step);

                    Area = new Rectangle(Area.X, (int)Position.Y, Area.Width, Area.Height);

                    // Speed reverses when Position reaches either bound, whichever order the
                    // bounds are given in. Equal bounds never reverse.
                    if (MoveFrom < MoveTo)
                    {
                        if ((Position.Y <= MoveFrom) || (Position.Y >= MoveTo))
                        {
                            Speed = -Speed;
                        }
                    }
                    else if (MoveFrom > MoveTo)
                    {
                        if ((Position.Y <= MoveTo) || (Position.Y >= MoveFrom))
                        {
                            Speed = -Speed;
                        }
                    }
                    Paddle.AdjustCollision(Position, Collisions);

                    // Stop at the turning points and wait a sec
                    if ((MoveFrom < MoveTo && Position.Y <= MoveFrom) || (MoveFrom > MoveTo && Position.Y >= MoveFrom))
                    {
                        // Only the MoveFrom end pauses, and Position snaps exactly onto it. Speed
                        // was already negated above, so the next run heads back toward MoveTo.
                        movePeriodLocal = MovePeriod;
                        bMoving = false;

                        Position = new Vector2(Position.X, MoveFrom);
                        Area = new Rectangle(Area.X, (int)Position.Y, Area.Width, Area.Height);
                        Paddle.AdjustCollision(Position, Collisions);
                    }
                }

            }
            else if (Type == SidebandType.Follow)
            {
                // Uses the leader's current Position, so if the leader updates later in the frame,
                // this piece trails it by one step.
                Position = new Vector2(Follow.Position.X + followOffset.X, Follow.Position.Y + followOffset.Y);
                Area = new Rectangle((int)Position.X, (int)Position.Y, Area.Width, Area.Height);

                Paddle.AdjustCollision(Position, Collisions);
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            spritebatch.Draw(sprite, Area, null, Color.White, 0f, Vector2.Zero, flipV, 0f);
        }

        public void DrawEnergy(SpriteBatch spritebatch, byte alpha)
        {
            // White tinted with alpha, so the overlay fades with that value.
            spritebatch.Draw(spriteEnergy, Area, null, new Color(Color.White, alpha), 0f, Vector2.Zero, flipV, 0f);
        }

		
        public Sideband Follow
        {
            get { return _follow; }
            set
            {
                // The offset is taken from truncated positions when Follow is assigned, so assign
                // it after both pieces are placed. Null makes the piece follow itself with zero
                // offset, which keeps it still.
                if (value != null)
                {
                    _follow = value;
					followOffset = new Point((int)Position.X - (int)_follow.Position.X, (int)Position.Y - (int)_follow.Position.Y);
                }
                else
                {
                    _follow = this;
					followOffset = new Point(0,0);
                }
            }
        }
    }
}

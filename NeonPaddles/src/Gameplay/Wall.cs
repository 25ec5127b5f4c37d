/*
 * A horizontal counterpart of Sideband: a Move wall slides along X between MoveFrom and MoveTo
 * after random waits, keeping Area and a single Left collision aligned with Position. It also
 * holds a Paddle energy object. Besides returning the sub-step count, GetIterations sets
 * InputState to one random special-move flag when that energy is full, so it must run before
 * InputState is read each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Neon_Paddles.Screens;

namespace Neon_Paddles.Gameplay
{
    public class Wall
    {
        internal WallTypes Type { get; private set; }
        public int MoveFrom { get; set; }
        public int MoveTo { get; set; }
        public float Speed { get; set; }
        public int MoveProbability { get; set; }

        private int _moveperiod;
        private int movePeriodLocal;
        private Texture2D sprite;
        private Texture2D spriteEnergy;
        private bool bMoving;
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
        private List<Collision> _collisions = new List<Collision>();
        public Rectangle Area { get; private set; }
        internal Vector2 Position { get; private set; }
        public Paddle.PaddleEnergy Energy { get; private set; }
        public UInt32 InputState { get; private set; }

        public Wall(WallTypes type, Texture2D sprite, Texture2D spriteEnergy, Rectangle area, Paddle.PaddleEnergy energy)
        {
            Type = type;

            this.sprite = sprite;
            this.spriteEnergy = spriteEnergy;

            Area = area;

            Position = new Vector2(Area.X, Area.Y);
            // One Left collision covering the whole area with zero offset, then aligned to
            // Position.
            Collisions.Add(new Collision(Collision.CollisionType.Left, Area, Point.Zero));
            SetCollisions();

            Speed = 0;

            Energy = energy;
        }
        public void SetCollisions()
        {
            Paddle.AdjustCollision(Position, Collisions);
        }

        public int GetIterations(float factor)
        {
            // Cleared on every call, so the flag lasts only for frames where the energy is full.
            InputState = 0;
            if (Energy.Value == GameScreen.EnergyFull)
            {
                // Shifting by 0 to 3 selects one of four consecutive flags, starting at
                // SpecialMove1.
                InputState = (uint)Input.InputState.SpecialMove1 << Game1.RandomNumber.Next(4);
            }
            return Math.Abs((int)(Speed / factor));
        }

        // Iterations should not be negative
        public void Update(int iterations)
        {
            Single step = Speed / iterations;

            if (Type == WallTypes.Move)
            {
                if (movePeriodLocal > 0)
                {
                    movePeriodLocal--;
                }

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
                    // Only X moves; Area keeps its Y.
                    Position = new Vector2(Position.X + step, Position.Y);

                    Area = new Rectangle((int)Position.X, Area.Y, Area.Width, Area.Height);

                    if (MoveFrom < MoveTo)
                    {
                        if ((Position.X <= MoveFrom) || (Position.X >= MoveTo))
                        {
                            Speed = -Speed;
                        }
                    }
                    else if (MoveFrom > MoveTo)
                    {
                        if ((Position.X <= MoveTo) || (Position.X >= MoveFrom))
                        {
                            Speed = -Speed;
                        }
                    }

                    Paddle.AdjustCollision(Position, Collisions);

                    // Stop at the turning points and wait a sec
                    if ((MoveFrom < MoveTo && Position.X <= MoveFrom) || (MoveFrom > MoveTo && Position.X >= MoveFrom))
                    {
                        // As in Sideband, the wall pauses only at MoveFrom, snapped exactly onto
                        // it, with Speed already reversed for the outward run.
                        movePeriodLocal = MovePeriod;
                        bMoving = false;

                        Position = new Vector2(MoveFrom, Position.Y);
                        Area = new Rectangle((int)Position.X, Area.Y, Area.Width, Area.Height);
                        Paddle.AdjustCollision(Position, Collisions);
                    }
                }
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            spritebatch.Draw(sprite, Area, null, Color.White);
        }

        public void DrawEnergy(SpriteBatch spritebatch, byte alpha)
        {
            spritebatch.Draw(spriteEnergy, Area, null, new Color(Color.White, alpha));
        }
    }
}

/*
 * Moves a ball in sub-steps and tests its four half-sprite collision areas against static
 * obstacles, paddles and an optional wall. Each rebound becomes a flipped direction, an aura flash
 * and messages added to the caller's list. A caller gets a step count from GetIterations and
 * passes it to Update, which moves by the speed divided by that count, so one frame's distance is
 * split into smaller moves between collision tests. SpecialMove holds the active special mode,
 * which changes speed in GetSpeed, direction in the ChangeDirection methods and motion in Update.
 * A side rebound off a paddle or the wall either starts a new mode or calls Reset to clear it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Neon_Paddles.Screens;

namespace Neon_Paddles.Gameplay
{
    public class Ball
    {
        /// <summary>
        /// These are direction ratios, not unit vectors; the Direction setter scales them to length
        /// 1, so (1, 0.38) becomes about (0.935, 0.355).
        /// </summary>
        public static readonly Vector2[] BallAngles =
        {
            new Vector2(1, 0.38f),
            new Vector2(1, 0.55f),
            new Vector2(1, 0.75f)
        };

        /// <summary>
        /// This margin is added on each side of the sprite for the aura and the bright rebound
        /// rectangles; the 240 in the sizes below is twice this value.
        /// </summary>
        private const int BallAuraOffset = 120;
        /// <summary>
        /// This is the index of the Right area, the fourth area added in the constructor, and the
        /// wall test relies on that order.
        /// </summary>
        private const int RightCollisionIndex = 3;
        /// <summary>
        /// This is the height of the top and bottom strips in a paddle's collision set, as
        /// PaddleAuto uses it.
        /// </summary>
        public const int CollisionSize = 20;

        private Texture2D sprite;
        private Texture2D spriteAura;
        private Vector2 _direction;
        private Vector2 lastPosition;

        public Point Size { get; private set; }
        private List<Collision> _collisions = new List<Collision>();
        public List<Collision> Collisions
        {
            get { return _collisions; }
        }
        public Vector2 Position { get; set; }
        public Vector2 Direction
        {
            get { return _direction; }
            // The stored value is always unit length, so Speed alone sets the distance covered per
            // frame.
            set
            {
                _direction = value;
                _direction.Normalize();
            }
        }
        public float Speed { get; set; }
        /// <summary>
        /// 0 means no special; values 1 to 4 are set from the special input flags on a side rebound
        /// off a paddle or the wall.
        /// </summary>
        public uint SpecialMove { get; private set; }
        /// <summary>
        /// Tail is set whenever a special starts and cleared by Reset or when mode 3 ends. When
        /// mode 1 ends, Tail stays set.
        /// </summary>
        public bool Tail { get; private set; }
        public byte AuraAlpha { get; set; }

        public Ball(Texture2D sprite, Texture2D spriteAura)
        {
            this.sprite = sprite;
            this.spriteAura = spriteAura;
            AuraAlpha = 0;
            SpecialMove = 0;

            Size = new Point(sprite.Width, sprite.Height);

            // The four areas overlap as halves: Up and Down split the sprite by height, Left and
            // Right split it by width. Each has its offset from the ball's top-left, so for a
            // 20x20 sprite the Down area is 20x10 at offset (0,10).
            Collisions.Add(new Collision(Collision.CollisionType.Up, new Rectangle(0, 0, sprite.Width, sprite.Height >> 1), Point.Zero));
            Collisions.Add(new Collision(Collision.CollisionType.Down, new Rectangle(0, 0, sprite.Width, sprite.Height >> 1), new Point(0, sprite.Height >> 1)));
            Collisions.Add(new Collision(Collision.CollisionType.Left, new Rectangle(0, 0, sprite.Width >> 1, sprite.Height), Point.Zero));
            Collisions.Add(new Collision(Collision.CollisionType.Right, new Rectangle(0, 0, sprite.Width >> 1, sprite.Height), new Point(sprite.Width >> 1, 0)));

            Reset();
        }

        /// <summary>
        /// Fades the aura by 8 per call, so a hit's value of 200 reaches 0 after 25 calls. Returns
        /// the number of Update sub-steps: the current speed divided by factor, truncated. Speed 12
        /// in mode 3 with factor 4 gives 24/4 = 6 steps.
        /// </summary>
        public int GetIterations(float factor)
        {
            if (AuraAlpha > 0)
                AuraAlpha -= 8;
            return (int)(GetSpeed() / factor);
        }

        /// <summary>
        /// Moves one sub-step and resolves collisions. The iterations value must match the count
        /// from GetIterations so that the steps add up to one frame's travel.
        /// </summary>
        public void Update(int iterations, List<Collision> CollideAgainst, List<Paddle> Paddles, Wall wall, List<GameScreen.Message> messageList)
        {
            lastPosition = Position;
            float speed = GetSpeed();
            Vector2 position = Position;

            // Example: a speed of 24 over 6 iterations moves 4 units along the unit Direction.
            speed /= iterations;
            position.X += Direction.X * speed;

            // Mode 3 freezes vertical motion, so the ball travels straight across at double speed.
            if (SpecialMove != 3)
                position.Y += Direction.Y * speed;

            // Mode 1 flips the vertical direction once, on the first step that takes the ball past
            // x=940 in its direction of travel. The mode then ends.
            if (SpecialMove == 1)
            {
                if ((Direction.X > 0 && position.X > 940) ||
                    (Direction.X < 0 && position.X < 940))
                {
                    Vector2 direction = Direction;
                    direction.Y = -direction.Y;
                    Direction = direction;
                    SpecialMove = 0;
                }
            }

            Position = position;

            // The new Position is handed to AdjustCollision along with the areas before any test,
            // so the tests below see this step's position.
            Paddle.AdjustCollision(Position, Collisions);

            // A vertical rebound off a static obstacle needs the ball's Down area on the
            // obstacle's Up area while moving down, or Up on Down while moving up. This direction
            // guard keeps a ball that has already flipped from flipping back while it still
            // overlaps.
            foreach (Collision ballCollision in Collisions)
                foreach (Collision obstacleCollision in CollideAgainst)
                    if (ballCollision.Collide(obstacleCollision))
                    {
                        if ((ballCollision.Type == Collision.CollisionType.Down && obstacleCollision.Type == Collision.CollisionType.Up && (Direction.Y > 0 || SpecialMove == 3)) ||
                            (ballCollision.Type == Collision.CollisionType.Up && obstacleCollision.Type == Collision.CollisionType.Down && (Direction.Y < 0 || SpecialMove == 3)))
                        {
                            // Mode 3 has no vertical motion, so any top or bottom contact ends it.
                            // The flip below then happens only if the direction still points into
                            // the obstacle.
                            if (SpecialMove == 3)
                            {
                                SpecialMove = 0;
                                Tail = false;
                            }
                            // This rectangle is 120 high and centred on the edge being hit, which
                            // is judged from the direction before the flip. A 20x20 ball at
                            // (500,300) moving up gives (380,240,260,120).
                            messageList.Add(new GameScreen.Message(GameScreen.Message.MessageType.ReboundBright, new Rectangle((int)Position.X - BallAuraOffset, (Direction.Y < 0 ? (int)Position.Y : (int)Position.Y + sprite.Height) - 60, 240 + sprite.Width, BallAuraOffset)));
                            if ((ballCollision.Type == Collision.CollisionType.Down && obstacleCollision.Type == Collision.CollisionType.Up && Direction.Y > 0) ||
                                (ballCollision.Type == Collision.CollisionType.Up && obstacleCollision.Type == Collision.CollisionType.Down && Direction.Y < 0))
                                ChangeDirectionY(ballCollision.Area, obstacleCollision.Area);
                            AuraAlpha = 200;
                            messageList.Add(new GameScreen.Message(GameScreen.Message.MessageType.Rebound, (int)Position.X + (sprite.Width >> 1)));
                        }
                        // Side rebounds off obstacles use the plain ChangeDirectionX, so they
                        // neither start nor end a special move.
                        if ((ballCollision.Type == Collision.CollisionType.Left && obstacleCollision.Type == Collision.CollisionType.Right && Direction.X < 0) ||
                            (ballCollision.Type == Collision.CollisionType.Right && obstacleCollision.Type == Collision.CollisionType.Left && Direction.X > 0))
                        {
                            messageList.Add(new GameScreen.Message(GameScreen.Message.MessageType.ReboundBright, new Rectangle((Direction.X < 0 ? (int)Position.X : (int)Position.X + sprite.Width) - 60, (int)Position.Y - BallAuraOffset, BallAuraOffset, 240 + sprite.Height)));
                            ChangeDirectionX(ballCollision.Area, obstacleCollision.Area);
                            AuraAlpha = 200;
                            messageList.Add(new GameScreen.Message(GameScreen.Message.MessageType.Rebound, (int)Position.X + (sprite.Width >> 1)));
                        }
                    }

            // A side hit on a paddle can score and can start or end a special move; a top or
            // bottom hit only flips the vertical direction.
            foreach (Collision ballCollision in Collisions)
                foreach (Paddle paddle in Paddles)
                    foreach (Collision paddleCollision in paddle.Collisions)
                        if (ballCollision.Collide(paddleCollision))
                        {
                            if ((ballCollision.Type == Collision.CollisionType.Left && paddleCollision.Type == Collision.CollisionType.Right && Direction.X < 0) ||
                                (ballCollision.Type == Collision.CollisionType.Right && paddleCollision.Type == Collision.CollisionType.Left && Direction.X > 0))
                            {
                                // Score is reported only when a wall is present and the paddle's
                                // exact type isn't PaddleAuto; Tail is sent along with it.
                                if (wall != null && paddle.GetType() != typeof(PaddleAuto))
                                    messageList.Add(new GameScreen.Message(GameScreen.Message.MessageType.AddScore, Tail));
                                ChangeDirectionX(paddle, ballCollision.Area, paddleCollision.Area);
                                paddle.AuraAlpha = GameScreen.AuraAlphaHit;
                                AuraAlpha = 200;
                                messageList.Add(new GameScreen.Message(GameScreen.Message.MessageType.Rebound, (int)Position.X + (sprite.Width >> 1)));
                            }
                            if ((ballCollision.Type == Collision.CollisionType.Up && paddleCollision.Type == Collision.CollisionType.Down && Direction.Y < 0) ||
                                (ballCollision.Type == Collision.CollisionType.Down && paddleCollision.Type == Collision.CollisionType.Up && Direction.Y > 0))
                            {
                                ChangeDirectionY(ballCollision.Area, paddleCollision.Area);
                                paddle.AuraAlpha = GameScreen.AuraAlphaHit;
                                AuraAlpha = 200;
                                messageList.Add(new GameScreen.Message(GameScreen.Message.MessageType.Rebound, (int)Position.X + (sprite.Width >> 1)));
                            }
                        }

            // The wall is tested only against the Right area and only while the ball moves right.
            // Like a paddle, it sends the ball back left and can start or end a special move.
            if (wall != null && Collisions[RightCollisionIndex].Collide(wall.Collisions[0]))
                if (Direction.X > 0)
                {
                    messageList.Add(new GameScreen.Message(GameScreen.Message.MessageType.ReboundBright, new Rectangle((Direction.X < 0 ? (int)Position.X : (int)Position.X + sprite.Width) - 60, (int)Position.Y - BallAuraOffset, BallAuraOffset, 240 + sprite.Height)));
                    ChangeDirectionX(wall, Collisions[RightCollisionIndex].Area, wall.Collisions[0].Area);
                    AuraAlpha = 200;
                    messageList.Add(new GameScreen.Message(GameScreen.Message.MessageType.Rebound, (int)Position.X + (sprite.Width >> 1)));
                }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            spritebatch.Draw(sprite, Position, Color.White);
        }

        /// <summary>
        /// Example: Speed 12 gives 24 in mode 3 and 18 in mode 4; all other modes use Speed as it
        /// is.
        /// </summary>
        private float GetSpeed()
        {
            float speed = Speed;

            if (SpecialMove == 3)
                speed *= 2;
            if (SpecialMove == 4)
                speed *= 1.5f;

            return speed;
        }

        /// <summary>
        /// Draws the aura 120 beyond the sprite on every side, with its alpha taken from AuraAlpha,
        /// so at 0 it is fully transparent.
        /// </summary>
        public void DrawAura(SpriteBatch spritebatch)
        {
            spritebatch.Draw(spriteAura, new Rectangle((int)Position.X - BallAuraOffset, (int)Position.Y - BallAuraOffset, 240 + sprite.Width, 240 + sprite.Height), new Color(Color.White, AuraAlpha));
        }

        /// <summary>
        /// Flips X, then starts the first special whose input flag is held while the paddle's
        /// energy is full, checking modes in order 1 to 4, and empties that energy. If no such move
        /// applies it calls Reset, so any running special ends on a plain return.
        /// </summary>
        private void ChangeDirectionX(Paddle paddle, Rectangle area1, Rectangle area2)
        {
            ChangeDirectionX(area1, area2);
            if ((paddle.PaddleInput.State.InputState & (uint)Input.InputState.SpecialMove1) != 0 && paddle.Energy.Value == GameScreen.EnergyFull)
            {
                SpecialMove = 1;
                Tail = true;
                paddle.Energy.Value = 0;
            }
            else if ((paddle.PaddleInput.State.InputState & (uint)Input.InputState.SpecialMove2) != 0 && paddle.Energy.Value == GameScreen.EnergyFull)
            {
                SpecialMove = 2;
                Tail = true;
                // Mode 2 sets a random slope at once. Next(10, 200) yields 10 to 199, so the
                // vertical part is 0.10 to 1.99 times the horizontal, with signs kept. A roll of
                // 150 gives (±1, ±1.5) before normalizing.
                if (SpecialMove == 2)
                    Direction = new Vector2(1 * Math.Sign(Direction.X), (Game1.RandomNumber.Next(10, 200) / 100f) * Math.Sign(Direction.Y));
                paddle.Energy.Value = 0;
            }
            else if ((paddle.PaddleInput.State.InputState & (uint)Input.InputState.SpecialMove3) != 0 && paddle.Energy.Value == GameScreen.EnergyFull)
            {
                SpecialMove = 3;
                Tail = true;
                paddle.Energy.Value = 0;
            }
            else if ((paddle.PaddleInput.State.InputState & (uint)Input.InputState.SpecialMove4) != 0 && paddle.Energy.Value == GameScreen.EnergyFull)
            {
                SpecialMove = 4;
                Tail = true;
                paddle.Energy.Value = 0;
            }
            else
                Reset();
        }

        /// <summary>
        /// This overload makes the same choice as the paddle overload, but reads the input flags
        /// and energy from the wall itself.
        /// </summary>
        private void ChangeDirectionX(Wall wall, Rectangle area1, Rectangle area2)
        {
            ChangeDirectionX(area1, area2);
            if ((wall.InputState & (uint)Input.InputState.SpecialMove1) != 0 && wall.Energy.Value == GameScreen.EnergyFull)
            {
                SpecialMove = 1;
                Tail = true;
                wall.Energy.Value = 0;
            }
            else if ((wall.InputState & (uint)Input.InputState.SpecialMove2) != 0 && wall.Energy.Value == GameScreen.EnergyFull)
            {
                SpecialMove = 2;
                Tail = true;
                if (SpecialMove == 2)
                    Direction = new Vector2(1 * Math.Sign(Direction.X), (Game1.RandomNumber.Next(10, 200) / 100f) * Math.Sign(Direction.Y));
                wall.Energy.Value = 0;
            }
            else if ((wall.InputState & (uint)Input.InputState.SpecialMove3) != 0 && wall.Energy.Value == GameScreen.EnergyFull)
            {
                SpecialMove = 3;
                Tail = true;
                wall.Energy.Value = 0;
            }
            else if ((wall.InputState & (uint)Input.InputState.SpecialMove4) != 0 && wall.Energy.Value == GameScreen.EnergyFull)
            {
                SpecialMove = 4;
                Tail = true;
                wall.Energy.Value = 0;
            }
            else
                Reset();
        }

        /// <summary>
        /// Reverses the horizontal part. While mode 2 is active, every rebound also re-rolls the
        /// slope within the same range.
        /// </summary>
        private void ChangeDirectionX(Rectangle area1, Rectangle area2)
        {
            Vector2 direction = Direction;
            direction.X = -direction.X;
            Direction = direction;

            if (SpecialMove == 2)
                Direction = new Vector2(1 * Math.Sign(Direction.X), (Game1.RandomNumber.Next(10, 200) / 100f) * Math.Sign(Direction.Y));
        }

        /// <summary>
        /// This is the vertical counterpart: it reverses Y and also re-rolls the slope while mode 2
        /// is active.
        /// </summary>
        private void ChangeDirectionY(Rectangle area1, Rectangle area2)
        {
            Vector2 direction = Direction;
            direction.Y = -direction.Y;
            Direction = direction;

            if (SpecialMove == 2)
                Direction = new Vector2(1 * Math.Sign(Direction.X), (Game1.RandomNumber.Next(10, 200) / 100f) * Math.Sign(Direction.Y));
        }

        /// <summary>
        /// Restores the standard angle from GameScreen.BallAngle while keeping the current
        /// direction signs, and clears the special mode and Tail. Because Math.Sign(0) is 0, a zero
        /// component stays zero.
        /// </summary>
        public void Reset()
        {
            Direction = new Vector2(GameScreen.BallAngle.X * Math.Sign(Direction.X), GameScreen.BallAngle.Y * Math.Sign(Direction.Y));
            SpecialMove = 0;
            Tail = false;
        }
    }
}

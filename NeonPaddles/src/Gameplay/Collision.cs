/*
 * Describes one axis-aligned hit box, tagged with the side it stands for and carrying an offset
 * from its owner's position, and tests two boxes for overlap.
 */
using System;
using Microsoft.Xna.Framework;

namespace Neon_Paddles.Gameplay
{
    public class Collision
    {
        /// <summary>
        /// Each side is a separate bit.
        /// </summary>
        public enum CollisionType : uint
        {
            Up = 0x00000001,
            Down = 0x00000002,
            Left = 0x00000004,
            Right = 0x00000008 
        }
        public CollisionType Type
        { get; private set; }
        public Rectangle Area
        { get; set; }

        public Point Offset
        { get; private set; }

        public Collision(CollisionType type, Rectangle area, Point offset)
        {
            Type = type;
            Area = area;
            Offset = offset;
        }

        public bool Collide(Collision against)
        {
            bool result = true;            

            // The strict comparisons make boxes that only touch still count as colliding; a box at
            // X 0, width 10 against one at X 10 returns true.
            if ((Area.X + Area.Width) < against.Area.X || Area.X > (against.Area.X + against.Area.Width) || (Area.Y + Area.Height) < against.Area.Y || Area.Y > (against.Area.Y + against.Area.Height))
            {
                result = false;
            }

            return result;
        }
    }
}

/*
 * Holds a named image with a position and zoom, resolves its texture from the texture library in
 * Load, and draws it stretched to the zoomed size. A negative coordinate stored on either axis
 * means "centre on that axis of a fixed 1920x1080 screen", which Position works out on each read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XmlContentShared
{
    public class MenuImage 
    {
        private const int ScreenSizeWidth = 1920;
        private const int ScreenSizeHeight = 1080;
        public string    ImageName { get; set; }

        [ContentSerializerIgnore]
        Point _position;
        public Point     Position
        {
            get
            {
                // Works on a copy so the stored negative marker survives; an X of -1 with a Width
                // of 400 reads as 960 - 200 = 760.
                Point LocalPosition = new Point(_position.X, _position.Y);

                if (LocalPosition.X < 0)
                    LocalPosition.X = (ScreenSizeWidth >> 1) - (Width >> 1);
                if (LocalPosition.Y < 0)
                    LocalPosition.Y = (ScreenSizeHeight >> 1) - (Height >> 1);

                return LocalPosition;
                
            }
            set
            {
                _position = value;
            }
        }

        [ContentSerializerIgnore]
        public Point     WriterPosition
        {
            get
            {
                return _position;
            }
        }
        public float     Zoom { get; set; }

        [ContentSerializerIgnore]
        public Texture2D ImageTexture { get; private set; }
        [ContentSerializerIgnore]
        public int       Width
        {
            get
            {
                // Needs Load to have run first. The scaled size is truncated toward zero, so a
                // 301-pixel texture at zoom 0.5 gives 150.
                return (int)(ImageTexture.Width * Zoom);
            }
        }
        [ContentSerializerIgnore]
        public int       Height
        {
            get
            {
                return (int)(ImageTexture.Height * Zoom);
            }
        }

        public void Load(LibraryTexture2D TextureLibrary)
        {
            ImageTexture = TextureLibrary[ImageName];
        }

        public void Draw(SpriteBatch spritebatch)
        {
            spritebatch.Draw(ImageTexture, new Rectangle(Position.X, Position.Y, Width, Height), Color.White);
        }
    }
}

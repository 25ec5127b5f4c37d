/*
 * Groups the background images and selectable options of one menu screen and tracks which option
 * is highlighted. The reader fills the two getter-only lists, and Load resolves every image and
 * option texture through one shared library. Draw renders all images and then all options, so the
 * options come later in the same batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace XmlContentShared
{
    public class MenuScreenLayout
    {
        public List<MenuImage> Images
        {
            get
            {
                return _images;
            }
        }
        public List<GameOption> Options
        {
            get
            {
                return _options;
            }
        }
        public string Back { get; set; }
        [ContentSerializerIgnore]
        public int OptionSelected
        {
            get { return _optionSelected; }
            set
            {
                _optionSelected = value;
                // Wraps the index so that stepping one past either end lands on the other: with 4
                // options, 4 becomes 0 and -1 becomes 3.
                if (_optionSelected >= Options.Count)
                    _optionSelected = 0;
                else if (_optionSelected < 0) _optionSelected = Options.Count - 1;
            }
        }
        [ContentSerializerIgnore]
        public GameOption SubOptionSelected
        {
            get
            {
                // Reads the option at the current index, so Options must be non-empty.
                return Options[OptionSelected];
            }
        }
        [ContentSerializerIgnore]
        int _optionSelected;
        public void Load(LibraryTexture2D TextureLibrary)
        {
            foreach (MenuImage image in Images)
                image.Load(TextureLibrary);
            foreach (GameOption option in Options)
                option.Load(TextureLibrary);
        }
        public void DrawImages(SpriteBatch spritebatch)
        {
            foreach (MenuImage image in Images)
                image.Draw(spritebatch);
        }
        public void DrawOptions(SpriteBatch spritebatch)
        {
            foreach (GameOption option in Options)
                option.Draw(spritebatch);
        }
        public void Draw(SpriteBatch spritebatch)
        {
            DrawImages(spritebatch);
            DrawOptions(spritebatch);
        }
        [ContentSerializerIgnore]
        private List<MenuImage> _images = new List<MenuImage>();
        [ContentSerializerIgnore]
        private List<GameOption> _options = new List<GameOption>();

    }
}

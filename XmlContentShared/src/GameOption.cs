/*
 * Describes one menu entry built from a main image, an action value and an optional list of named
 * textures that the player can cycle through. A content reader fills the serialized properties.
 * Load then resolves the main image and every option name into textures through the shared texture
 * library. Load must run before Draw, GetOption or the size properties are used. Edges and size
 * come from the main image's resolved position and zoomed size, and the selected option texture is
 * drawn at the right end of TotalWidth.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace XmlContentShared
{
    public class GameOption
    {
        public enum Actions
        {
            None,
            GoToMenuScreenLayout,
            PlayGame,
            Exit
        }

        public MenuImage MainOption { get; set; }
        public Actions Action { get; set; }
        public string ActionDescription { get; set; }
        public int TotalWidth { get; set; }
        /// <summary>
        /// Getter only; the reader appends names to this list, and Width switches to TotalWidth as
        /// soon as it holds any.
        /// </summary>
        public  List<string> OptionsName
        {
            get
            {
                return _optionsName;
            }
        }
 
        [ContentSerializerIgnore]
        public int OptionSelected
        {
            get { return _optionSelected; }
            // Wraps around the loaded textures: with 3 options, setting 3 gives 0 and setting -1
            // gives 2; with none loaded, any value ends as 0.
            set
            {
                _optionSelected = value;
                if(_optionSelected >= options.Count)
                    _optionSelected = 0;
                else if (_optionSelected < 0)
                    _optionSelected = Math.Max(0, options.Count - 1);
            }
        }
        [ContentSerializerIgnore]
        public Point Position 
        { 
            get { return  MainOption.Position; }
        }
        [ContentSerializerIgnore]
        public int Left 
        {
            get { return MainOption.Position.X; }
        }
        [ContentSerializerIgnore]
        public int Right 
        { 
            get { return MainOption.Position.X + Width; }
        }
        [ContentSerializerIgnore]
        public int Top
        {
            get { return MainOption.Position.Y; }
        }
        [ContentSerializerIgnore]
        public int Bottom 
        {
            get { return MainOption.Position.Y + MainOption.Height; }
        }
        [ContentSerializerIgnore]
        public int Width
        {
            get
            {
                if(OptionsName.Count > 0)
                    return TotalWidth;
                return MainOption.Width;
            }
        }
        [ContentSerializerIgnore]
        public int Height
        {
            get 
            {
                return MainOption.Height; 
            }
        }

        [ContentSerializerIgnore]
        List<Texture2D> options = new List<Texture2D>();
        [ContentSerializerIgnore]
        protected List<string> _optionsName = new List<string>();
        [ContentSerializerIgnore]
        int _optionSelected;

        public void Load(LibraryTexture2D TextureLibrary)
        {
            MainOption.Load(TextureLibrary);
            foreach (string name in _optionsName)
                options.Add(TextureLibrary[name]);
           
        }

        public Texture2D GetOption()
        {
            return options[OptionSelected];
        }

        public void Draw(SpriteBatch spritebatch)
        {
            MainOption.Draw(spritebatch);
            // The selected texture is right-aligned to TotalWidth and vertically centred on the
            // main image. With the main image at X 100 and height 40, TotalWidth 500 and an 80x60
            // option, the option is drawn at X 520 and shifted up by 10.
            if (options.Count > 0)
                spritebatch.Draw(options[OptionSelected], new Rectangle(MainOption.Position.X + TotalWidth - options[OptionSelected].Width, MainOption.Position.Y - ((options[OptionSelected].Height - MainOption.Height) >> 1), options[OptionSelected].Width, options[OptionSelected].Height), Color.White);
        }
    }
}

/*
 * Loads textures through a ContentManager and caches them by the requested asset name, so repeated
 * lookups return the same texture.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace XmlContentShared
{
    public class LibraryTexture2D
    {
        public LibraryTexture2D(ContentManager ContentLoader) { contentLoader = ContentLoader; }
        Dictionary<string, Texture2D> _data = new Dictionary<string, Texture2D>();
        public Texture2D this[string assetName]
        {
            get
            {
                // A name ending in an underscore gets a language suffix before loading, so
                // "title_" loads "title_es" when the low byte of the UI culture's LCID is 0x0A.
                // The cache keeps the unsuffixed key, so the language seen on the first lookup
                // sticks.
                if (!_data.ContainsKey(assetName)) 
                    _data.Add(assetName, contentLoader.Load<Texture2D>(assetName.EndsWith("_") ? assetName + GetSystemLanguageName() : assetName));
                return _data[assetName];
            }
        }

        public static string GetSystemLanguageName()
        {
            switch (CultureInfo.CurrentUICulture.LCID & 0xFF)
            {
                case 0x0A:
                    return "es";
            }
            return "en";
        }

        private ContentManager contentLoader;
    }
}

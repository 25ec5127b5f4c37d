/*
 * Builds a new MenuScreenLayout from compiled content. It appends the image list and then the
 * option list to its collections before reading Back, an order that must match how the content was
 * written.
 */
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;

namespace XmlContentShared
{
    public class MenuScreenLayoutTypeReader : ContentTypeReader<MenuScreenLayout>
    {
        protected override MenuScreenLayout Read(ContentReader input, MenuScreenLayout existingInstance)
        {
            existingInstance = new MenuScreenLayout();
            existingInstance.Images.AddRange(input.ReadObject<List<MenuImage>>());
            existingInstance.Options.AddRange(input.ReadObject<List<GameOption>>());
            existingInstance.Back = input.ReadString();

            return existingInstance;
        }
    }
}

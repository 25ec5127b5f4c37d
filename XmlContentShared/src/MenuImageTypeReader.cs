/*
 * Builds a new MenuImage from compiled content by reading its image name, position and zoom in
 * that order; the raw position, negatives included, goes straight into the stored field.
 */
using Microsoft.Xna.Framework.Content;

namespace XmlContentShared
{
    public class MenuImageTypeReader : ContentTypeReader<MenuImage>
    {
        protected override MenuImage Read(ContentReader input, MenuImage existingInstance)
        {
            existingInstance = new MenuImage();
            existingInstance.ImageName = input.ReadString();
            existingInstance.Position = input.ReadObject<Microsoft.Xna.Framework.Point>();
            existingInstance.Zoom = input.ReadSingle();
            
            return existingInstance;
        }
    }
}

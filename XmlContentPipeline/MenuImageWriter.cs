#region Using Statements
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using XmlContentShared;
#endregion

namespace XmlContentPipeline
{
    /// <summary>
    /// Writes a menu image in the order MenuImageTypeReader reads it. The raw position is written,
    /// so a negative (centring) coordinate stays negative.
    /// </summary>
    [ContentTypeWriter]
    public class MenuImageWriter : ContentTypeWriter<MenuImage>
    {
        protected override void Write(ContentWriter output, MenuImage value)
        {
            output.Write(value.ImageName);
            output.WriteObject(value.WriterPosition);
            output.Write(value.Zoom);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "XmlContentShared.MenuImageTypeReader, XmlContentShared";
        }
    }
}

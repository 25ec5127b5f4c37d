/*
 * Serializes a MenuScreenLayout into compiled content at build time. The image and option
 * collections go through WriteObject, which serializes each one with the writer registered for its
 * type. The Back value is written directly after them, so the reader must read it last.
 */
#region Using Statements
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using XmlContentShared;
#endregion

namespace XmlContentPipeline
{
    /// <summary>
    /// Writes a menu screen in the order MenuScreenLayoutTypeReader reads it: images, options, Back.
    /// </summary>
    [ContentTypeWriter]
    public class MenuScreenLayoutWriter : ContentTypeWriter<MenuScreenLayout>
    {
        protected override void Write(ContentWriter output, MenuScreenLayout value)
        {
            output.WriteObject(value.Images);
            output.WriteObject(value.Options);
            output.Write(value.Back);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "XmlContentShared.MenuScreenLayoutTypeReader, XmlContentShared";
        }
    }
}

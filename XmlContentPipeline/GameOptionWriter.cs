/*
 * Serializes a GameOption into compiled content at build time. The main option and the option-name
 * list go through WriteObject, which uses the writers registered for their types. The action is
 * cast to an Int32, and the description and width are written directly.
 */
#region Using Statements
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using XmlContentShared;
#endregion

namespace XmlContentPipeline
{
    /// <summary>
    /// Writes a menu option in the order GameOptionTypeReader reads it.
    /// </summary>
    [ContentTypeWriter]
    public class GameOptionWriter : ContentTypeWriter<GameOption>
    {
        protected override void Write(ContentWriter output, GameOption value)
        {
            output.WriteObject(value.MainOption);
            output.Write((int)value.Action);
            output.Write(value.ActionDescription);
            output.Write(value.TotalWidth);
            output.WriteObject(value.OptionsName);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            // The game finds the reader by this assembly-qualified name, so renaming or moving
            // that class breaks loading.
            return "XmlContentShared.GameOptionTypeReader, XmlContentShared";
        }
    }
}

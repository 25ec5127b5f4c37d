/*
 * Serializes a StageConfig into compiled content in four groups: paddle, sideband, ball and wall
 * settings. Each enum is cast to int, so the reader must cast the Int32 back to the same enum
 * type. The sideband collections go through WriteObject with their own writers, and the wall
 * period and probability are written as they are.
 */
#region Using Statements
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using XmlContentShared;
#endregion

namespace XmlContentPipeline
{
    /// <summary>
    /// Writes a stage in the order StageConfigTypeReader reads it; enums go out as Int32.
    /// </summary>
    [ContentTypeWriter]
    public class StageConfigWriter : ContentTypeWriter<StageConfig>
    {
        protected override void Write(ContentWriter output, StageConfig value)
        {
            // The stored number is the enum member's underlying value. Reordering an enum that has
            // no explicit values changes those numbers, so content built earlier would then read
            // as other members.
            output.Write((int)value.PaddleSize);
            output.WriteObject(value.EnergyChargeSpeeds);

            output.Write((int)value.GoalPosts);
            output.Write((int)value.Obstacles);
            output.Write((int)value.PaddleCenter);

            output.WriteObject(value.SidebandTypes);
            output.WriteObject(value.SidebandSpeeds);
            output.WriteObject(value.SidebandMovePeriods);
            output.WriteObject(value.SidebandMoveProbabilities);

            output.Write((int)value.BallAngle);
            output.Write((int)value.BallSpeed);

            output.Write((int)value.WallType);
            output.Write((int)value.WallSpeed);
            output.Write(value.WallPeriod);
            output.Write(value.WallProbability);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "XmlContentShared.StageConfigTypeReader, XmlContentShared";
        }
    }
}

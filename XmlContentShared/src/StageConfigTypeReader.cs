/*
 * Builds a new StageConfig from compiled content, reading single enums as 32-bit integers cast to
 * their types and the per-slot arrays as whole objects. The read order is fixed and must match the
 * write order exactly; a skipped or reordered field shifts every later value.
 */
using Microsoft.Xna.Framework.Content;

namespace XmlContentShared
{
    public class StageConfigTypeReader : ContentTypeReader<StageConfig>
    {
        protected override StageConfig Read(ContentReader input, StageConfig existingInstance)
        {
            existingInstance = new StageConfig();

            // Enum values are cast without range checks, so an unknown integer becomes an unnamed
            // enum value.
            existingInstance.PaddleSize = (PaddleSizes)input.ReadInt32();
            existingInstance.EnergyChargeSpeeds = input.ReadObject<EnergyChargeSpeed[]>();
          
            existingInstance.GoalPosts = (SidesType)input.ReadInt32();
            existingInstance.Obstacles = (UpDownType)input.ReadInt32();
            existingInstance.PaddleCenter = (PaddleAutoType)input.ReadInt32();

            existingInstance.SidebandTypes = input.ReadObject<SidebandType[]>();
            existingInstance.SidebandSpeeds = input.ReadObject<SidebandSpeed[]>();
            existingInstance.SidebandMovePeriods = input.ReadObject<int[]>();
            existingInstance.SidebandMoveProbabilities = input.ReadObject<int[]>();

            existingInstance.BallAngle = (BallAngleType)input.ReadInt32();
            existingInstance.BallSpeed = (BallSpeeds)input.ReadInt32();

            existingInstance.WallType = (WallTypes)input.ReadInt32();
            existingInstance.WallSpeed = (WallSpeeds)input.ReadInt32();
            existingInstance.WallPeriod = input.ReadInt32();
            existingInstance.WallProbability = input.ReadInt32();

            return existingInstance;
        }
    }
}

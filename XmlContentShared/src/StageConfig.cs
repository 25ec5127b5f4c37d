/*
 * Defines the enums for stage settings in the global namespace, along with the StageConfig class
 * that holds one stage's values for paddles, goal posts, obstacles, sidebands, ball and walls.
 * Values come from StageConfigTypeReader, and the class neither checks nor relates its fields.
 */
using Microsoft.Xna.Framework;
using System;

public enum PaddleSizes
{
    Large,
    Short
}

/// <summary>
/// Members from Slow onward carry explicit numbers and None is 0, so the reader's int casts map 0,
/// 2, 3 and 4 onto them. A number outside these still casts, to an unnamed value.
/// </summary>
public enum EnergyChargeSpeed
{
     None, 
     Slow = 2, 
     Medium = 3, 
     Fast = 4 
}

public enum SidesType
{
    None,
    Left,
    Right,
    Both
}

public enum UpDownType
{
    None,
    Up,
    Down,
    Both
}

public enum PaddleAutoType
{
    None,
    Fixed,
    Move
}

public enum ServeType
{
    Left,
    Right,
    Random
}

public enum SidebandType
{
    Fixed,
    Move,
    Follow
}

/// <summary>
/// Explicit numbers, like BallSpeeds and WallSpeeds below; casting an integer from content yields
/// the member with that number.
/// </summary>
public enum SidebandSpeed
{
    Slow = 2, 
    Medium = 5, 
    Fast = 10
}

public enum BallAngleType
{
    Low, 
    Medium, 
    High
}

public enum BallSpeeds
{
    Slow = 20, 
    Medium = 35, 
    Fast = 50
}

 public enum WallTypes
{
    Fixed,
    Move
}

public enum WallSpeeds
{
    Slow = 2,
    Medium = 5, 
    Fast = 10
}

namespace XmlContentShared
{
    public class StageConfig
    {
        public  PaddleSizes      PaddleSize {get;set;}
        /// <summary>
        /// The getter hands out the stored array itself, so callers writing its elements change
        /// this config.
        /// </summary>
        public EnergyChargeSpeed[] EnergyChargeSpeeds
        {
            get
            {
                return _energyChargeSpeeds;
            }
            set
            {
                _energyChargeSpeeds = value;
            }
        }
        public  SidesType        GoalPosts {get;set;}
        public  UpDownType      Obstacles {get;set;}
        public  PaddleAutoType   PaddleCenter {get;set;}
        public  SidebandType[]   SidebandTypes 
        {
            get
            {
                return _sidebandTypes;
            }
            set
            {
                _sidebandTypes = value;
            }
        }
        public SidebandSpeed[] SidebandSpeeds
        {
            get
            {
                return _sidebandSpeeds;
            }
            set
            {
                _sidebandSpeeds = value;
            }
        }
        public int[] SidebandMovePeriods
        {
            get
            {
                return _sidebandMovePeriods;
            }
            set
            {
                _sidebandMovePeriods = value;
            }
        }
        public int[] SidebandMoveProbabilities
        {
            get
            {
                return _sidebandMoveProbabilities;
            }
            set
            {
                _sidebandMoveProbabilities = value;
            }
        }
        public BallAngleType BallAngle { get; set; }
        public  BallSpeeds       BallSpeed {get;set;}
        public  WallTypes        WallType {get;set;}
        public  WallSpeeds       WallSpeed {get;set;}
        public  int              WallPeriod { get; set; }
        public  int              WallProbability { get; set; }
        /// <summary>
        /// Each array starts with two default slots, but the setters replace the array outright, so
        /// after the reader runs the length is whatever the content held.
        /// </summary>
        EnergyChargeSpeed[] _energyChargeSpeeds = new EnergyChargeSpeed[2];
        SidebandType[] _sidebandTypes = new SidebandType[2];
        SidebandSpeed[] _sidebandSpeeds = new SidebandSpeed[2];
        int[] _sidebandMovePeriods = new int[2];
        int[] _sidebandMoveProbabilities = new int[2];
    }
}

/*
 * Polls one gamepad and packs the result into a single reused InputData: a bitmask of InputState
 * flags plus the vertical values of both thumbsticks. GetState clears that object, then sets a bit
 * for each stick direction past a 0.1 dead zone, for Start, Back and the four face buttons, and
 * for at most one special move. The same instance is returned on every call, so a caller that
 * keeps one frame's state must Clone it before the next poll overwrites it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Neon_Paddles.Gameplay
{
    public class Input
    {
        /// <summary>
        /// Bits of InputData.InputState: stick directions and special moves sit in the low byte,
        /// face buttons in the next byte, Pause and Back in the top nibble.
        /// </summary>
        public enum InputState : uint
        {
            UpLeftStick = 0x00000001,
            DownLeftStick = 0x00000002,
            UpRightStick = 0x00000004,
            DownRightStick = 0x00000008,
            SpecialMove1 = 0x00000010,
            SpecialMove2 = 0x00000020,
            SpecialMove3 = 0x00000040,
            SpecialMove4 = 0x00000080,
            ButtonA = 0x00000100,
            ButtonB = 0x00000200,
            ButtonX = 0x00000400,
            ButtonY = 0x00000800,
            Pause = 0x10000000,
            Back = 0x20000000
        }

        public InputData State
        {
            get { return _state; }

            protected set { _state = value; }
        }

        private InputData _state = new InputData();

        public InputData GetState(PlayerIndex index)
        {
            // Resetting first keeps flags and stick values from the previous poll from carrying
            // over.
            State.Reset();

            GamePadState state = GamePad.GetState(index);

            // Values within ±0.1 count as neutral and leave both the flag and StickValue[0] at
            // zero; the stored value keeps its sign, positive meaning up.
            if(state.ThumbSticks.Left.Y > 0.1f)
            {
                State.InputState |= (uint)InputState.UpLeftStick;
                State.StickValue[0] = state.ThumbSticks.Left.Y;
            }
            else if(state.ThumbSticks.Left.Y < -0.1f)
            {
                State.InputState |= (uint)InputState.DownLeftStick;
                State.StickValue[0] = state.ThumbSticks.Left.Y;
            }
            // Same test for the right stick, stored in slot 1.
            if (state.ThumbSticks.Right.Y > 0.1f)
            {
                State.InputState |= (uint)InputState.UpRightStick;
                State.StickValue[1] = state.ThumbSticks.Right.Y;
            }
            else if (state.ThumbSticks.Right.Y < -0.1f)
            {
                State.InputState |= (uint)InputState.DownRightStick;
                State.StickValue[1] = state.ThumbSticks.Right.Y;
            }
            

            if(state.IsButtonDown(Buttons.Start))
            {
                State.InputState |= (uint)InputState.Pause;
            }

            if (state.IsButtonDown(Buttons.Back))
            {
                State.InputState |= (uint)InputState.Back;
            }

            if(state.IsButtonDown(Buttons.A))
            {
                State.InputState |= (uint)InputState.ButtonA;
            }

            if(state.IsButtonDown(Buttons.B))
            {
                State.InputState |= (uint)InputState.ButtonB;
            }

            if(state.IsButtonDown(Buttons.X))
            {
                State.InputState |= (uint)InputState.ButtonX;
            }

            if(state.IsButtonDown(Buttons.Y))
            {
                State.InputState |= (uint)InputState.ButtonY;
            }

            // The else-if chain sets just one special move even when several are held, in the
            // priority left shoulder, left trigger, right shoulder, right trigger.
            if (state.IsButtonDown(Buttons.LeftShoulder))
            {
                State.InputState |= (uint)InputState.SpecialMove1;
            }
            else if(state.Triggers.Left > 0.1f)
            {
                State.InputState |= (uint)InputState.SpecialMove2;
            }
            else if(state.IsButtonDown(Buttons.RightShoulder))
            {
                State.InputState |= (uint)InputState.SpecialMove3;
            }
            else if(state.Triggers.Right > 0.1f)
            {
                State.InputState |= (uint)InputState.SpecialMove4;
            }

            return State;
        }

        /// <summary>
        /// One poll result; StickValue slot 0 holds the left stick, slot 1 the right.
        /// </summary>
        public class InputData : ICloneable
        {
            public uint InputState
            { get; set; }

            public float[] StickValue
            { get { return _stickValue;} }

            private float[] _stickValue = new float[2];            

            internal void Reset()
            {
                this.InputState = 0;
                StickValue[0] = 0f;
                StickValue[1] = 0f;
            }


            public object Clone()
            {
                InputData data = new InputData();
                data.InputState = this.InputState;
                // The array is cloned so the copy does not change when the source is reset by the
                // next poll.
                data._stickValue = (float[])_stickValue.Clone();
                
                return data;
            }

        }
    }
}

/*
 * Adds menu-navigation flags on top of the gameplay input read. After the base reading, the left
 * stick past ±0.5 and the D-pad set direction bits. The previous state is kept so
 * CheckNewInputState can report a press only on the frame it begins, which means GetState should
 * be called once per frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Neon_Paddles.Screens
{
	// All menus controls might be used in-game (score screen)
	// as well as when a menu is visible
	public class MenuInput : Gameplay.Input
	{
		/// <summary>
		/// Stick and D-pad specific bits sit beside the generic Up, Down, Left and Right, so menus
		/// can test either kind.
		/// </summary>
		[FlagsAttribute]
		public enum InputState : UInt32
		{
			UpLeftStick = 0x1,
			DownLeftStick = 0x2,
			UpRightStick = 0x4,
			DownRightStick = 0x8,
			SpecialMove1 = 0x10,
			SpecialMove2 = 0x20,
			SpecialMove3 = 0x40,
			SpecialMove4 = 0x80,
			ButtonA = 0x100,
			ButtonB = 0x200,
			ButtonX = 0x400,
			ButtonY = 0x800,
			Pause = 0x10000000,
			Back = 0x20000000,
			Up = 0x1000,
			Down = 0x2000,
			Left = 0x4000,
			Right = 0x8000,
			LeftLeftStick = 0x10000,
			RightLeftStick = 0x20000,
			DPadLeft = 0x40000,
			DPadRight = 0x80000,
		}

		private Gameplay.Input.InputData _lastState = new InputData();
		public new InputData LastState
		{
			get
			{
				return _lastState;
			}
		}

		public new InputData GetState(PlayerIndex index)
		{
			// Snapshots the old State before it is replaced, which gives CheckNewInputState its
			// previous frame.
			_lastState = (InputData)State.Clone();
			State = base.GetState(index);

			GamePadState thisGamepadState = GamePad.GetState(index);
			// X and Y are tested separately, so a diagonal sets both a horizontal and a vertical
			// flag.
			if (thisGamepadState.ThumbSticks.Left.X > 0.5f)
			{
				State.InputState |= (UInt32)MenuInput.InputState.RightLeftStick;
				State.InputState |= (UInt32)MenuInput.InputState.Right;
			}
			else if (thisGamepadState.ThumbSticks.Left.X < -0.5f)
			{
				State.InputState |= (UInt32)MenuInput.InputState.LeftLeftStick;
				State.InputState |= (UInt32)MenuInput.InputState.Left;
			}
			if (thisGamepadState.ThumbSticks.Left.Y > 0.5f)
			{
				State.InputState |= (UInt32)MenuInput.InputState.UpLeftStick;
				State.InputState |= (UInt32)MenuInput.InputState.Up;
			}
			else if (thisGamepadState.ThumbSticks.Left.Y < -0.5f)
			{
				State.InputState |= (UInt32)MenuInput.InputState.Down;
				State.InputState |= (UInt32)MenuInput.InputState.DownLeftStick;
			}

			// If both are held, down wins over up. Unlike left and right, these set no D-pad
			// specific bit.
			if (thisGamepadState.IsButtonDown(Buttons.DPadDown))
			{
				State.InputState |= (UInt32)MenuInput.InputState.Down;
			}
			else if (thisGamepadState.IsButtonDown(Buttons.DPadUp))
			{
				State.InputState |= (UInt32)MenuInput.InputState.Up;
			}

			if (thisGamepadState.IsButtonDown(Buttons.DPadLeft))
			{
				State.InputState |= (UInt32)MenuInput.InputState.Left;
				State.InputState |= (UInt32)MenuInput.InputState.DPadLeft;
			}
			else if (thisGamepadState.IsButtonDown(Buttons.DPadRight))
			{
				State.InputState |= (UInt32)MenuInput.InputState.Right;
				State.InputState |= (UInt32)MenuInput.InputState.DPadRight;
			}

			return State;
		}

		public bool CheckNewInputState(MenuInput.InputState state)
		{
			// With a combined mask, this returns true if any of the bits is set now and none of
			// them was set last frame.
			if ((State.InputState & (UInt32)state) != 0 && (LastState.InputState & (UInt32)state) == 0)
			{
				return true;
			}

			return false;
		}
	}
}

/*
 * Keeps per-frame snapshots of the four gamepads so callers can ask whether a button is held,
 * released or newly pressed, on one pad or on any pad. Update must run once per frame before any
 * query. It moves the current snapshot into lastState and polls a fresh one, and this is what
 * makes the newly-pressed checks work.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DrateDex
{
	public static class controller
	{
		/// <summary>
		/// Indexed by player number 0 to 3; any other number throws IndexOutOfRangeException.
		/// </summary>
		static GamePadState[] state = new GamePadState[4];
		static GamePadState[] lastState = new GamePadState[4];
		static bool[] connected = new bool[4];


		public static bool IsConnected(int gamePadNo)
		{
			return connected[gamePadNo];
		}

		public static bool ButtonPressed(Buttons button, int gamePadNo)
		{
			if (state[gamePadNo].IsButtonDown(button))
			{
				return true;
			}

			return false;
		}

		public static bool ButtonPressed(Buttons button)
		{
			for (int i = 0; i < 4; i++)
			{
				if(state[i].IsButtonDown(button))
				{
					return true;
				}
			}
			
			return false;
		}

        public static bool ButtonUp(Buttons button, int gamePadNo)
        {
            if (state[gamePadNo].IsButtonUp(button))
            {
                return true;
            }

            return false;
        }

        public static bool ButtonUp(Buttons button)
        {
            for (int i = 0; i < 4; i++)
            {
                // Unlike the other any-pad checks, this one counts only connected pads, so an
                // unplugged pad cannot make it true.
                if (connected[i] && state[i].IsButtonUp(button))
                {
                    return true;
                }
            }

            return false;
        }

		public static bool ButtonPressedFrame(Buttons button, int gamePadNo)
		{
            // True only on the first Update after the button goes down; holding it gives false
            // from then on.
            if (state[gamePadNo].IsButtonDown(button) && lastState[gamePadNo].IsButtonUp(button))
			{
				return true;
			}

			return false;
		}

		public static bool ButtonPressedFrame(Buttons button)
		{
			for (int i = 0; i < 4; i++ )
			{
                if (state[i].IsButtonDown(button) && lastState[i].IsButtonUp(button))
				{
					return true;
				}
			}

			return false;
		}

		public static Vector2 LeftStick(int gamePadNo)
		{
			return state[gamePadNo].ThumbSticks.Left;
		}

		public static Vector2 RightStick(int gamePadNo)
		{
			return state[gamePadNo].ThumbSticks.Right;
		}

        /// <summary>
        /// Resets the last state and state vars
        /// </summary>
        public static void Reset()
        {
            for (int i = 0; i < state.Length; i++)
            {
                // Default states have every button released, so a button still held at the next
                // Update reports as newly pressed. The connected flags are left as they were.
                lastState[i] = new GamePadState();
                state[i] = new GamePadState();
            }
        }

		public static void Update()
		{
			for (int i = 0; i < 4; i++)
			{
				lastState[i] = state[i];
                // The circular dead zone applies to the stick's combined movement rather than to
                // each axis separately.
                state[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.Circular);

                GamePadCapabilities capabilities = GamePad.GetCapabilities((PlayerIndex)i);
                connected[i] = capabilities.IsConnected;
			}
		}

	}
}

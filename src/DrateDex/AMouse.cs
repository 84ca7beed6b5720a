using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using System.Linq;

namespace DrateDex
{
	/// <summary>
    /// An enhancement on the mouse class
	/// </summary>
	public static class AMouse
	{
        private static MouseState state;
        private static MouseState lastState;



        

        /// <summary>
        /// updates the state.
        /// </summary>

        public static void Update()
        {
            // Copy the current state into lastState before reading the new one. Reversing the
            // order makes both fields equal, so the Frame and wheel checks never fire. Call this
            // exactly once per frame; a second call in the same frame also makes the two states
            // match.
            lastState = state;
            state = Mouse.GetState();
        }
 
        /// <summary>
        /// Checks if the middle button is pushed.
        /// </summary>

        public static bool MiddleButtonPressed()
        {
            if (state.MiddleButton == ButtonState.Pressed)
            {
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// Checks if the left button is pressed.
        /// </summary>
        public static bool LeftButtonPressed()
        {
            if (state.LeftButton == ButtonState.Pressed)
            {
                return true;
            }

            else
                return false;
        }


        /// <summary>
        /// Checks if the right button is pressed.
        /// </summary>

        public static bool RightButtonPressed()
        {
            if (state.RightButton == ButtonState.Pressed)
            {
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// Checks if the left button is released.
        /// </summary>
        public static bool LeftButtonRealesed()
        {
            // True on every frame the button is up, not only on the frame it is let go.
            if (state.LeftButton == ButtonState.Released)
                return true;

            return false;
        }


        /// <summary>
        /// Checks if the right button is released.
        /// </summary>
        public static bool RightButtonRealesed()
        {
            if (state.RightButton == ButtonState.Released)
                return true;

            return false;
        }

        /// <summary>
        /// Checks if the middle button is pushed, the frame it's pushed, means that only when we want to take effect only on the first frame which it's being pressed.
        /// </summary>

        public static bool MiddleButtonFrame()
        {
            // True only on the first frame of a press. Held down, it returns false from the next
            // Update on. A button already down at the first Update counts as a fresh press,
            // because lastState starts as the default Released state.
            if (state.MiddleButton == ButtonState.Pressed && lastState.MiddleButton == ButtonState.Released) 
            {
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// Returns true when the left button is being pressed, only on the frame the left button is pressed from the releaased state
        /// </summary>
        public static bool LeftButtonFrame()
        {
            if (state.LeftButton == ButtonState.Pressed && lastState.LeftButton == ButtonState.Released)
            {
                return true;
            }

            else
                return false;
        }


        /// <summary>
        /// Returns true when the right button is being pressed, only on the frame the right button is pressed from the releaased state
        /// </summary>

        public static bool RightButtonFrame()
        {
            if (state.RightButton == ButtonState.Pressed && lastState.RightButton == ButtonState.Released)
            {
                return true;
            }

            else
                return false;
        }


        /// <summary>
        /// When the mouse wheel is up
        /// </summary>

        public static bool MiddleButtonUp()
        {
            // ScrollWheelValue is a running total, so only the change since the last frame is
            // seen. For example, 120 to 240 gives true for one frame, whatever the size of the
            // step.
            if (state.ScrollWheelValue > lastState.ScrollWheelValue)
                return true;

            return false;
        }


        /// <summary>
        /// When the mouse wheel is down
        /// </summary>
        public static bool MiddleButtonDown()
        {
            if (state.ScrollWheelValue < lastState.ScrollWheelValue)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the position of the mouse at the moment.
        /// </summary>

        public static Vector2 Position
        {
            get
            {
                return new Vector2(state.X, state.Y);
            }
        }

        /// <summary>
        /// Returns the position of the mouse in the previous frame.
        /// </summary>

        public static Vector2 LastPosition
        {
            get
            {
                // Subtract this from Position to get the movement for the frame, e.g. (10,5) to
                // (13,5) gives (3,0).
                return new Vector2(lastState.X, lastState.Y);
            }
        }
	}
}

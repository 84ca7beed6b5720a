#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;
#endregion

namespace DrateDex
{
	/// <summary>
	/// An input helper class
	/// </summary>
	public static class AKeyboard
	{
		#region private variables
		private static KeyboardState state;
		private static KeyboardState lastState;
		#endregion
		/// <summary>
		/// detects that if a Keys.xxx button which you want to click is down
		/// <example>
		/// instead of 
		/// <code>
		///	if(Keyboard.GetState().IsKeyDown(Key.Space))
		/// </code>
		/// use
		/// <code>
		/// if (AKeyboard.ButtonPressed(Keys.Space))
		///	</code>
		/// </example>
		/// </summary>
		/// <param name="key">button</param>
		/// <returns>boolean</returns>
		public static bool ButtonPressed(Keys key)
		{
			// This reads the state cached by the last Update, not the live keyboard.
			if (state.IsKeyDown(key))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// detects that if a Keys.xxx button which you want to click is up
		/// <example>
		/// instead of 
		/// <code>
		///	if(Keyboard.GetState().IsKeyUp(Key.Space))
		/// </code>
		/// use
		/// <code>
		/// if (AKeyboard.ButtonUp(Keys.Space))
		///	</code>
		/// </example>
		/// </summary>
		/// <param name="key">button</param>
		/// <returns>boolean</returns>
		public static bool ButtonUp(Keys key)
		{
			if (state.IsKeyUp(key))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// returns true only when the key is pressed when the game is started 
		/// and at the begining of the frame for the second time and so on 
		/// and then quits when the key is released
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public static bool KeyPressedFrame(Keys key)
		{
			// True only on the frame the key goes down. A key held for three frames reports true
			// once.
			if (state.IsKeyDown(key) && lastState.IsKeyUp(key))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// resets the keyboard state 
		/// </summary>
		public static void Reset()
		{
			// Both states are emptied, so a key held through Reset reports a fresh press after the
			// next Update.
			lastState = new KeyboardState();
			state = new KeyboardState();
		}

		/// <summary>
		/// updates the states
		/// </summary>
		public static void Update()
		{
			// This must run once per frame before any query. Copying state into lastState first is
			// what makes KeyPressedFrame detect edges.
			lastState = state;
			state = Keyboard.GetState();
		}
	}
}

/*
 * Maps each player action to mouse, keyboard and gamepad checks, exposed as static read-only
 * properties that callers poll. Each property asks the input helpers every time it is read, so its
 * value follows whatever state those helpers hold at that moment. Every gamepad check except Pause
 * passes BaseGame.currentController. Several actions share one control, so one press can satisfy
 * more than one property.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using DrateDex;

namespace Cubicity
{
    public static class InputHandler
    {
        public static bool FireWeapon
        {
            get { return AMouse.LeftButtonFrame() || controller.ButtonPressedFrame(Buttons.RightTrigger, BaseGame.currentController); }
        }

        public static bool ChangeWeaponDown
        {
            get { return AMouse.MiddleButtonDown() || controller.ButtonPressedFrame(Buttons.LeftShoulder, BaseGame.currentController); }
        }

        public static bool ChangeWeaponUp
        {
            get { return AMouse.MiddleButtonUp(); }
        }

        /// <summary>
        /// Keys.A is also read by ShowLeftingMenu and MoveLeft, so one press of A can satisfy all
        /// three properties.
        /// </summary>
        public static bool StartShowingLeftingMenu
        {
            get { return AKeyboard.KeyPressedFrame(Keys.A); }
        }

        public static bool ShowLeftingMenu
        {
            get { return AKeyboard.ButtonPressed(Keys.A); }
        }

        /// <summary>
        /// Any negative left-stick X counts, however small: X = -0.01 already returns true.
        /// Keyboard input here is the Left arrow or A.
        /// </summary>
        public static bool MoveLeft
        {
            get { return AKeyboard.ButtonPressed(Keys.Left) || AKeyboard.ButtonPressed(Keys.A) ||
                controller.LeftStick(BaseGame.currentController).X < 0; }
        }

        /// <summary>
        /// Mirrors MoveLeft: any positive stick X, such as 0.01, returns true, as do the Right
        /// arrow and D.
        /// </summary>
        public static bool MoveRight
        {
            get { return AKeyboard.ButtonPressed(Keys.Right) || AKeyboard.ButtonPressed(Keys.D) ||
                controller.LeftStick(BaseGame.currentController).X > 0; }
        }

        public static bool DropObject
        {
            get { return AMouse.RightButtonFrame(); }
        }

        public static bool DropObjectWithoutAiming
        {
            get { return AKeyboard.KeyPressedFrame(Keys.Down) || AKeyboard.KeyPressedFrame(Keys.S) || 
                controller.ButtonPressedFrame(Buttons.LeftTrigger, BaseGame.currentController); }
        }


        /// <summary>
        /// This is the only gamepad check here that passes no controller index to
        /// ButtonPressedFrame.
        /// </summary>
        public static bool Pause
        {
            get { return AKeyboard.KeyPressedFrame(Keys.Escape) || controller.ButtonPressedFrame(Buttons.Start); }
        }

        public static Vector2 MovingStick
        {
            get { return controller.LeftStick(BaseGame.currentController); }
        }

        public static Vector2 AimingStick
        {
            get { return controller.RightStick(BaseGame.currentController); }
        }

        /// <summary>
        /// The object-cycling properties are split by device: up and bottom use only the D-pad,
        /// right uses RightShoulder or X, and left uses only the Z key.
        /// </summary>
        public static bool GetNextUpObject
        {
            get { return controller.ButtonPressedFrame(Buttons.DPadRight, BaseGame.currentController); }
        }

        public static bool GetNextBotObject
        {
            get { return controller.ButtonPressedFrame(Buttons.DPadDown, BaseGame.currentController); }
        }

        public static bool GetNextRightObject
        {
            get { return controller.ButtonPressedFrame(Buttons.RightShoulder, BaseGame.currentController) || 
                AKeyboard.KeyPressedFrame(Keys.X);
            }
        }

        /// <summary>
        /// Gamepad Back also appears in IgnoreCutScene, so the same press answers true to both
        /// properties.
        /// </summary>
        public static bool RestartLevel
        {
            get { return AKeyboard.KeyPressedFrame(Keys.R) || controller.ButtonPressedFrame(Buttons.Back, BaseGame.currentController); }
        }

        public static bool GetNextLeftObject
        {
            get { return AKeyboard.KeyPressedFrame(Keys.Z); }
        }

        public static bool IgnoreCutScene
        {
            get
            {
                return AKeyboard.KeyPressedFrame(Keys.Enter) || AKeyboard.KeyPressedFrame(Keys.Space) ||
                   controller.ButtonPressedFrame(Buttons.Back, BaseGame.currentController) ||
                   controller.ButtonPressedFrame(Buttons.A, BaseGame.currentController)
                    ;

            }
        }
    }
}

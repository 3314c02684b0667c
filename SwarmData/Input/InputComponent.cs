using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SwarmData.Input
{
    /// <summary>
    /// The input of one player: that player's game pad and, for player one, the keyboard. It keeps
    /// this frame's and last frame's states, so a "stroke" is a button or key that went down this
    /// frame and a "press" one that is held.
    /// </summary>
    public class InputComponent
    {
        private readonly PlayerIndex playerIndex;
        private KeyboardState keyboardState;
        private KeyboardState lastKeyboardState;
        private GamePadState gamePadState;
        private GamePadState lastGamePadState;
        private float vibrationTimeLeft;

        public InputComponent(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// This frame's game pad state (sticks, triggers and buttons).
        /// </summary>
        public GamePadState GamePadState
        {
            get { return gamePadState; }
        }

        /// <summary>
        /// Takes this frame's states; the previous ones become last frame's. Counts down a
        /// running vibration by <paramref name="elapsedSeconds"/> and stops it when its time is
        /// up. <see cref="InputComponentManager.Update"/> calls it with the polled devices; a test
        /// may call it with states of its own.
        /// </summary>
        public void Update(KeyboardState keyboard, GamePadState gamePad, float elapsedSeconds)
        {
            lastKeyboardState = keyboardState;
            keyboardState = keyboard;
            lastGamePadState = gamePadState;
            gamePadState = gamePad;

            if (vibrationTimeLeft > 0f)
            {
                vibrationTimeLeft -= elapsedSeconds;
                if (vibrationTimeLeft <= 0f)
                {
                    GamePad.SetVibration(playerIndex, 0f, 0f);
                }
            }
        }

        /// <summary>
        /// True when <paramref name="key"/> went down this frame.
        /// </summary>
        public bool IsStrokeKey(Keys key)
        {
            return keyboardState.IsKeyDown(key) && lastKeyboardState.IsKeyUp(key);
        }

        /// <summary>
        /// True while <paramref name="key"/> is held.
        /// </summary>
        public bool IsPressKey(Keys key)
        {
            return keyboardState.IsKeyDown(key);
        }

        /// <summary>
        /// True when the pad's <paramref name="button"/> went down this frame (stick directions
        /// such as <see cref="Buttons.LeftThumbstickUp"/> count as buttons).
        /// </summary>
        public bool IsStrokeButton(Buttons button)
        {
            return gamePadState.IsButtonDown(button) && lastGamePadState.IsButtonUp(button);
        }

        /// <summary>
        /// True when the pad button or the key of <paramref name="pad"/> (see
        /// <see cref="ControlPad"/>) went down this frame.
        /// </summary>
        public bool IsStrokeControlPad(ControlPad pad)
        {
            switch (pad)
            {
                case ControlPad.A:
                case ControlPad.Accept:
                    // Alt+Enter is the window's full-screen key on a PC, not the A button.
                    return IsStrokeButton(Buttons.A) ||
                        (IsStrokeKey(Keys.Enter) && !IsPressKey(Keys.LeftAlt) && !IsPressKey(Keys.RightAlt));
                case ControlPad.B:
                case ControlPad.Circle:
                    return IsStrokeButton(Buttons.B) || IsStrokeKey(Keys.Back);
                case ControlPad.X:
                case ControlPad.Square:
                    return IsStrokeButton(Buttons.X) || IsStrokeKey(Keys.X);
                case ControlPad.Start:
                    return IsStrokeButton(Buttons.Start) || IsStrokeKey(Keys.Space);
                case ControlPad.Pause:
                    return IsStrokeButton(Buttons.Start) || IsStrokeKey(Keys.P);
                case ControlPad.Left:
                    return IsStrokeButton(Buttons.DPadLeft) || IsStrokeButton(Buttons.LeftThumbstickLeft) ||
                        IsStrokeKey(Keys.Left);
                case ControlPad.Right:
                    return IsStrokeButton(Buttons.DPadRight) || IsStrokeButton(Buttons.LeftThumbstickRight) ||
                        IsStrokeKey(Keys.Right);
                case ControlPad.Up:
                    return IsStrokeButton(Buttons.DPadUp) || IsStrokeButton(Buttons.LeftThumbstickUp) ||
                        IsStrokeKey(Keys.Up);
                case ControlPad.DPadDown:
                    return IsStrokeButton(Buttons.DPadDown) || IsStrokeKey(Keys.PageDown);
                case ControlPad.DPadLeft:
                    return IsStrokeButton(Buttons.DPadLeft) || IsStrokeKey(Keys.Home);
                case ControlPad.DPadUp:
                    return IsStrokeButton(Buttons.DPadUp) || IsStrokeKey(Keys.PageUp);
                case ControlPad.Click:
                    return IsStrokeButton(Buttons.LeftStick) || IsStrokeKey(Keys.C);
                default:
                    throw new ArgumentOutOfRangeException(nameof(pad));
            }
        }

        /// <summary>
        /// Runs the pad's left and right motors at the given speeds (0 to 1) for
        /// <paramref name="time"/> seconds.
        /// </summary>
        public void SetGamePadVibration(float time, float left, float right)
        {
            GamePad.SetVibration(playerIndex, left, right);
            vibrationTimeLeft = time;
        }
    }
}

using System;
using Microsoft.Xna.Framework;
using SwarmData.Input;

namespace SwarmData.Screen
{
    /// <summary>
    /// A screen of the game, kept on the <see cref="GameScreenManager"/>'s stack. A screen comes on
    /// over <see cref="TransitionOnTime"/> and goes off over <see cref="TransitionOffTime"/>
    /// (<see cref="TransitionPosition"/> runs from 1 to 0 coming on and from 0 to 1 going off).
    /// Setting <see cref="IsExiting"/> (or calling <see cref="ExitScreen"/>) sends it off; once off it
    /// is <see cref="ScreenState.Hidden"/> for the rest of that update, then the manager removes it
    /// (<see cref="FinalizeScreen"/>, <see cref="UnloadContent"/>) and adds its
    /// <see cref="NextScreen"/>, unless the screen added a screen itself after it began to exit.
    /// The virtual members that do nothing here are hooks for the screens.
    /// </summary>
    public class GameScreen
    {
        private float transitionPosition = 1f;
        private ScreenState screenState = ScreenState.TransitionOn;
        private bool otherScreenHasFocus;

        /// <summary>The player found by <see cref="DetectGamePadUsed"/>.</summary>
        protected PlayerIndex gamePadUsed;

        /// <summary>
        /// Set by the manager when this screen added a screen after it began to exit; its
        /// <see cref="NextScreen"/> is then not added for it.
        /// </summary>
        internal bool handedOver;

        /// <summary>The screen that follows this one.</summary>
        public GameScreen NextScreen { get; set; }

        public TimeSpan TransitionOnTime { get; set; }

        public TimeSpan TransitionOffTime { get; set; }

        /// <summary>0 when fully on, 1 when fully off.</summary>
        public float TransitionPosition
        {
            get { return transitionPosition; }
        }

        /// <summary>255 when fully on, 0 when fully off.</summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255f - transitionPosition * 255f); }
        }

        public ScreenState ScreenState
        {
            get { return screenState; }
        }

        /// <summary>True once the screen is going off for good.</summary>
        public bool IsExiting { get; set; }

        /// <summary>True when the screen is coming on or on and has the input focus.</summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                    (screenState == ScreenState.TransitionOn || screenState == ScreenState.Active);
            }
        }

        /// <summary>The game's screen manager.</summary>
        public GameScreenManager GameScreenManager
        {
            get { return FrameworkCore.ScreenManager; }
        }

        protected static FontManager FontManager
        {
            get { return FrameworkCore.FontManager; }
        }

        /// <summary>
        /// True when some player pressed Start or A this frame (player one also with Space or
        /// Enter); that player is put in <see cref="gamePadUsed"/>.
        /// </summary>
        public bool DetectGamePadUsed()
        {
            for (int i = 0; i < InputComponentManager.InputCount; i++)
            {
                InputComponent input = FrameworkCore.InputManager.GetInputComponent((PlayerIndex)i);
                if (input.IsStrokeControlPad(ControlPad.Start) || input.IsStrokeControlPad(ControlPad.A))
                {
                    gamePadUsed = (PlayerIndex)i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the screen off over <see cref="TransitionOffTime"/>, or removes it at once when
        /// that time is zero.
        /// </summary>
        public void ExitScreen()
        {
            IsExiting = true;
            if (TransitionOffTime == TimeSpan.Zero)
            {
                transitionPosition = 1f;
                screenState = ScreenState.Hidden;
                FrameworkCore.ScreenManager.RemoveScreen(this);
            }
        }

        /// <summary>Tells the screen the size of the view (calls <see cref="OnSize(Rectangle)"/>).</summary>
        public void OnSize()
        {
            OnSize(new Rectangle(0, 0, FrameworkCore.ViewWidth, FrameworkCore.ViewHeight));
        }

        /// <summary>Called when the screen is added, after <see cref="LoadContent"/>.</summary>
        public virtual void InitializeScreen()
        {
        }

        /// <summary>Called when the screen is removed, before <see cref="UnloadContent"/>.</summary>
        public virtual void FinalizeScreen()
        {
        }

        /// <summary>Loads the screen's content; called when the screen is added.</summary>
        public virtual void LoadContent()
        {
        }

        /// <summary>Releases the screen's content; called when the screen is removed.</summary>
        public virtual void UnloadContent()
        {
        }

        /// <summary>Lays the screen out for the view rectangle <paramref name="newRect"/>.</summary>
        public virtual void OnSize(Rectangle newRect)
        {
        }

        /// <summary>
        /// Moves the transition: a screen that is exiting, or covered by another screen, goes off;
        /// any other comes on.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting || coveredByOtherScreen)
            {
                screenState = MoveTransition(gameTime, TransitionOffTime, 1f) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                screenState = MoveTransition(gameTime, TransitionOnTime, -1f) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>Handles input; called for the top screen that is coming on or on.</summary>
        public virtual void HandleInput(GameTime gameTime)
        {
        }

        /// <summary>Draws the screen; called for every screen that is not hidden, bottom first.</summary>
        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Moves <see cref="TransitionPosition"/> one frame toward 1 (<paramref name="direction"/> 1)
        /// or 0 (-1) over <paramref name="time"/>; true while it has not got there.
        /// </summary>
        private bool MoveTransition(GameTime gameTime, TimeSpan time, float direction)
        {
            float step = time == TimeSpan.Zero ? 1f : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            transitionPosition = MathHelper.Clamp(transitionPosition + step * direction, 0f, 1f);
            return direction > 0f ? transitionPosition < 1f : transitionPosition > 0f;
        }
    }
}

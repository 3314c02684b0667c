using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SwarmData.Input;

namespace SwarmData.Screen
{
    /// <summary>
    /// The stack of screens. Each frame it updates them from the top down (only the top screen
    /// that is coming on or on gets the input), removes those that have gone off, and draws the
    /// rest from the bottom up. A screen added while another is going off waits until that one has
    /// been removed, so a screen never starts before the one it replaces has cleared the scene.
    /// </summary>
    public class GameScreenManager
    {
        /// <summary>Each player's menu actions this frame (see <see cref="GameScreenInput"/>).</summary>
        public GameScreenInput[] screenInput;

        private readonly List<GameScreen> screens = new List<GameScreen>();
        private readonly List<(GameScreen screen, bool loadContent)> waitingScreens = new List<(GameScreen, bool)>();

        /// <summary>The screen whose update, input or removal is running, or null.</summary>
        private GameScreen currentScreen;

        public GameScreenManager()
        {
            screenInput = new GameScreenInput[InputCount];
            for (int i = 0; i < InputCount; i++)
            {
                screenInput[i] = new GameScreenInput();
            }
        }

        /// <summary>The game's graphics device.</summary>
        public GraphicsDevice GraphicsDevice
        {
            get { return FrameworkCore.Game.GraphicsDevice; }
        }

        /// <summary>Number of players whose input the screens read.</summary>
        public int InputCount
        {
            get { return InputComponentManager.InputCount; }
        }

        /// <summary>
        /// Puts <paramref name="screen"/> on top of the stack: its content is loaded (unless
        /// <paramref name="loadContent"/> is false, for a screen whose content was loaded
        /// already), then it is initialised. While a screen is going off, the new one waits until
        /// it has been removed. Adding a screen that is on the stack or waiting does nothing.
        /// A screen that adds a screen after it began to exit has handed over to it: its own
        /// <see cref="GameScreen.NextScreen"/> is then not added when it goes.
        /// </summary>
        public void AddScreen(GameScreen screen, bool loadContent)
        {
            if (currentScreen != null && currentScreen.IsExiting)
            {
                currentScreen.handedOver = true;
            }

            if (screens.Contains(screen) || waitingScreens.Exists(waiting => waiting.screen == screen))
            {
                return;
            }

            if (IsAnyScreenExiting())
            {
                waitingScreens.Add((screen, loadContent));
            }
            else
            {
                OpenScreen(screen, loadContent);
            }
        }

        /// <summary>
        /// Darkens the whole view with black of opacity <paramref name="alpha"/> (0 to 255).
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;
            SpriteBatch spriteBatch = FrameworkCore.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(FrameworkCore.BlankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height),
                new Color(0, 0, 0, alpha));
            spriteBatch.End();
        }

        /// <summary>
        /// Fills <see cref="screenInput"/>, updates the screens from the top down, gives the input
        /// to the top screen that is coming on or on, removes the screens that have gone off and
        /// then adds the screens that were waiting for them.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < InputCount; i++)
            {
                InputComponent input = FrameworkCore.InputManager.GetInputComponent((PlayerIndex)i);
                screenInput[i].MenuSelect = input.IsStrokeControlPad(ControlPad.A);
                screenInput[i].MenuCancel = input.IsStrokeControlPad(ControlPad.B);
                screenInput[i].MenuLeftBumber = input.IsStrokeButton(Buttons.LeftShoulder) || input.IsStrokeKey(Keys.Q);
                screenInput[i].MenuRightBumber = input.IsStrokeButton(Buttons.RightShoulder) || input.IsStrokeKey(Keys.E);
            }

            GameScreen[] stack = screens.ToArray();
            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            for (int i = stack.Length - 1; i >= 0; i--)
            {
                GameScreen screen = stack[i];
                if (!screens.Contains(screen))
                {
                    continue;   // removed by a screen above it this frame
                }

                currentScreen = screen;
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(gameTime);
                        otherScreenHasFocus = true;
                    }
                    coveredByOtherScreen = true;
                }
                currentScreen = null;

                if (screen.IsExiting && screen.ScreenState == ScreenState.Hidden)
                {
                    RemoveScreen(screen);
                }
            }

            if (waitingScreens.Count > 0 && !IsAnyScreenExiting())
            {
                (GameScreen screen, bool loadContent)[] waiting = waitingScreens.ToArray();
                waitingScreens.Clear();
                foreach ((GameScreen screen, bool loadContent) in waiting)
                {
                    OpenScreen(screen, loadContent);
                }
            }
        }

        /// <summary>Draws every screen that is not hidden, from the bottom up.</summary>
        public void Draw(GameTime gameTime)
        {
            GameScreen[] stack = screens.ToArray();
            for (int i = 0; i < stack.Length; i++)
            {
                if (stack[i].ScreenState != ScreenState.Hidden)
                {
                    stack[i].Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// Takes <paramref name="screen"/> off the stack (finalises it and unloads its content),
        /// then adds its next screen unless the screen handed over to a screen itself.
        /// </summary>
        internal void RemoveScreen(GameScreen screen)
        {
            if (!screens.Remove(screen))
            {
                return;
            }

            GameScreen previousScreen = currentScreen;
            currentScreen = screen;
            screen.FinalizeScreen();
            screen.UnloadContent();
            if (!screen.handedOver && screen.NextScreen != null)
            {
                AddScreen(screen.NextScreen, true);
            }
            currentScreen = previousScreen;
        }

        private void OpenScreen(GameScreen screen, bool loadContent)
        {
            if (loadContent)
            {
                screen.LoadContent();
            }
            screen.InitializeScreen();
            screens.Add(screen);
        }

        private bool IsAnyScreenExiting()
        {
            return screens.Exists(screen => screen.IsExiting);
        }
    }
}

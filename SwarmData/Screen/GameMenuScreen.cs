using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SwarmData.Input;

namespace SwarmData.Screen
{
    /// <summary>
    /// A screen with a menu whose focus each player moves on their own: a vertical index (Up/Down:
    /// pad DPad or left stick, arrow keys) and a horizontal index (Left/Right). Each index runs
    /// from 0 to <see cref="numVertical"/> / <see cref="numHorizontal"/> and wraps round at either
    /// end; when that bound is 0 the index is not bounded and the screen keeps it in range itself.
    /// Moving the focus calls <see cref="OnFocusEntry"/>, select (<see cref="ControlPad.Square"/>:
    /// pad X / X key) calls <see cref="OnSelectedEntry"/> and raises <see cref="Accepted"/>, exit
    /// (pad Back / Escape) calls <see cref="OnExit"/>; every update calls <see cref="OnUpdateEntry"/>.
    /// Select is not A / Enter because the options screens use A, Enter, Space and B themselves to
    /// leave editing or close, and select to start editing; the pause screen and the awards screen
    /// select with Square too.
    /// </summary>
    public class GameMenuScreen : GameScreen
    {
        private readonly List<object> menuEntries = new List<object>();

        /// <summary>Whether Up/Down move the vertical index.</summary>
        protected bool verticalMenu = true;

        /// <summary>Whether Left/Right move the horizontal index.</summary>
        protected bool horizontalMenu = true;

        /// <summary>The last vertical index; 0 leaves the index unbounded.</summary>
        protected int numVertical;

        /// <summary>The last horizontal index; 0 leaves the index unbounded.</summary>
        protected int numHorizontal;

        /// <summary>Each player's vertical index.</summary>
        protected int[] selectedVerticalEntryIndex = new int[InputComponentManager.InputCount];

        /// <summary>Each player's horizontal index.</summary>
        protected int[] selectedHorizontalEntryIndex = new int[InputComponentManager.InputCount];

        /// <summary>Set by a level-select menu to mark itself as one.</summary>
        protected bool isLevelScreen;

        /// <summary>Whether the screen currently shows its trial version (kept by the screen).</summary>
        protected bool isTrialMode;

        /// <summary>Raised after an entry is selected.</summary>
        public event EventHandler<EventArgs> Accepted;

        /// <summary>Number of players whose input moves the menu.</summary>
        public static int InputCount
        {
            get { return InputComponentManager.InputCount; }
        }

        /// <summary>The menu's entries; the screens use their count.</summary>
        public List<object> MenuEntries
        {
            get { return menuEntries; }
        }

        public void AddMenuEntry(object entry)
        {
            menuEntries.Add(entry);
        }

        public void SetVerticalEntryIndex(int inputIndex, int index)
        {
            selectedVerticalEntryIndex[inputIndex] = index;
        }

        public void SetHorizontalEntryIndex(int inputIndex, int index)
        {
            selectedHorizontalEntryIndex[inputIndex] = index;
        }

        /// <summary>Called when player <paramref name="inputIndex"/> selects the focused entry.</summary>
        public virtual void OnSelectedEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
        }

        /// <summary>Called when player <paramref name="inputIndex"/> has moved the focus.</summary>
        public virtual void OnFocusEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
        }

        /// <summary>Called when player <paramref name="inputIndex"/> asks to leave the menu.</summary>
        public virtual void OnExit(int inputIndex)
        {
        }

        /// <summary>Called every update with every player's indices.</summary>
        public virtual void OnUpdateEntry(GameTime gameTime, int[] verticalEntryIndex, int[] horizontalEntryIndex)
        {
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            OnUpdateEntry(gameTime, selectedVerticalEntryIndex, selectedHorizontalEntryIndex);
        }

        /// <summary>Moves each player's focus, and selects or exits, from that player's input.</summary>
        public override void HandleInput(GameTime gameTime)
        {
            for (int i = 0; i < InputCount; i++)
            {
                InputComponent input = FrameworkCore.InputManager.GetInputComponent((PlayerIndex)i);
                bool moved = false;

                if (verticalMenu)
                {
                    if (input.IsStrokeControlPad(ControlPad.Up))
                    {
                        MoveFocus(selectedVerticalEntryIndex, i, -1, numVertical);
                        moved = true;
                    }
                    else if (input.IsStrokeButton(Buttons.DPadDown) || input.IsStrokeButton(Buttons.LeftThumbstickDown) ||
                        input.IsStrokeKey(Keys.Down))
                    {
                        MoveFocus(selectedVerticalEntryIndex, i, 1, numVertical);
                        moved = true;
                    }
                }

                if (horizontalMenu)
                {
                    if (input.IsStrokeControlPad(ControlPad.Left))
                    {
                        MoveFocus(selectedHorizontalEntryIndex, i, -1, numHorizontal);
                        moved = true;
                    }
                    else if (input.IsStrokeControlPad(ControlPad.Right))
                    {
                        MoveFocus(selectedHorizontalEntryIndex, i, 1, numHorizontal);
                        moved = true;
                    }
                }

                if (moved)
                {
                    OnFocusEntry(i, selectedVerticalEntryIndex[i], selectedHorizontalEntryIndex[i]);
                }

                if (input.IsStrokeControlPad(ControlPad.Square))
                {
                    OnSelectedEntry(i, selectedVerticalEntryIndex[i], selectedHorizontalEntryIndex[i]);
                    if (Accepted != null)
                    {
                        Accepted(this, EventArgs.Empty);
                    }
                }
                else if (input.IsStrokeButton(Buttons.Back) || input.IsStrokeKey(Keys.Escape))
                {
                    OnExit(i);
                }
            }
        }

        /// <summary>
        /// Steps <paramref name="indices"/>[<paramref name="inputIndex"/>] by
        /// <paramref name="step"/>, wrapping round within 0 to <paramref name="last"/> when
        /// <paramref name="last"/> is above 0.
        /// </summary>
        private static void MoveFocus(int[] indices, int inputIndex, int step, int last)
        {
            int index = indices[inputIndex] + step;
            if (last > 0)
            {
                if (index > last)
                {
                    index = 0;
                }
                else if (index < 0)
                {
                    index = last;
                }
            }
            indices[inputIndex] = index;
        }
    }
}

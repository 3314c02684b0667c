using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SwarmData.Input;

namespace SwarmData
{
    /// <summary>
    /// Owns one <see cref="InputComponent"/> per player and feeds them the polled devices every
    /// frame. The keyboard belongs to player one.
    /// </summary>
    public class InputComponentManager
    {
        /// <summary>Number of players (game pads).</summary>
        internal const int InputCount = 4;

        private readonly InputComponent[] inputs = new InputComponent[InputCount];

        public InputComponentManager()
        {
            for (int i = 0; i < InputCount; i++)
            {
                inputs[i] = new InputComponent((PlayerIndex)i);
            }
        }

        /// <summary>
        /// The input of player <paramref name="index"/>.
        /// </summary>
        public InputComponent GetInputComponent(PlayerIndex index)
        {
            return inputs[(int)index];
        }

        /// <summary>
        /// Polls the keyboard and the four game pads and updates every player's input.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            KeyboardState keyboard = Keyboard.GetState();
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = 0; i < InputCount; i++)
            {
                PlayerIndex player = (PlayerIndex)i;
                inputs[i].Update(player == PlayerIndex.One ? keyboard : new KeyboardState(),
                    GamePad.GetState(player), elapsedSeconds);
            }
        }
    }
}

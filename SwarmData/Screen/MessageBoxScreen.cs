using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData.Input;

namespace SwarmData.Screen
{
    /// <summary>
    /// A message over the current screen, on a dark box, with a line naming its keys. A question
    /// (the one-argument form) is accepted with pad A / Enter and cancelled with pad B / Backspace;
    /// a notice (<c>acknowledgeOnly</c> true) is only accepted, so whatever waits on
    /// <see cref="Accepted"/> always follows it. Either way the box then goes off.
    /// </summary>
    public class MessageBoxScreen : GameScreen
    {
        private const string QuestionKeys = "Enter / A = OK      Backspace / B = Cancel";
        private const string NoticeKeys = "Enter / A = OK";

        private readonly string message;
        private readonly bool acknowledgeOnly;
        private SpriteFont font;

        /// <summary>A question, answered with OK or Cancel.</summary>
        public MessageBoxScreen(string message)
            : this(message, false)
        {
        }

        /// <summary>
        /// A question, or with <paramref name="acknowledgeOnly"/> a notice that can only be
        /// acknowledged.
        /// </summary>
        public MessageBoxScreen(string message, bool acknowledgeOnly)
        {
            this.message = message;
            this.acknowledgeOnly = acknowledgeOnly;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        /// <summary>Raised when the message is accepted.</summary>
        public event EventHandler<EventArgs> Accepted;

        /// <summary>Raised when the question is cancelled.</summary>
        public event EventHandler<EventArgs> Cancelled;

        public override void LoadContent()
        {
            font = FrameworkCore.FontManager.CreateFont("MessageBoxFont", "Font/SwarmGame_font");
        }

        /// <summary>
        /// Any player may answer. The box starts going off before the event is raised, so screens
        /// the listeners add come after it.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            for (int i = 0; i < InputComponentManager.InputCount; i++)
            {
                InputComponent input = FrameworkCore.InputManager.GetInputComponent((PlayerIndex)i);
                if (input.IsStrokeControlPad(ControlPad.A))
                {
                    ExitScreen();
                    if (Accepted != null)
                    {
                        Accepted(this, EventArgs.Empty);
                    }
                    return;
                }
                if (!acknowledgeOnly && input.IsStrokeControlPad(ControlPad.B))
                {
                    ExitScreen();
                    if (Cancelled != null)
                    {
                        Cancelled(this, EventArgs.Empty);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Dims the screens below, then draws the box with the message and the key line centred
        /// on the view; text is sized to the view's height.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GameScreenManager manager = FrameworkCore.ScreenManager;
            manager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            Viewport viewport = manager.GraphicsDevice.Viewport;
            string keys = acknowledgeOnly ? NoticeKeys : QuestionKeys;
            float messageScale = viewport.Height * 0.04f / font.LineSpacing;
            float keysScale = messageScale * 0.75f;
            Vector2 messageSize = font.MeasureString(message) * messageScale;
            Vector2 keysSize = font.MeasureString(keys) * keysScale;
            float margin = viewport.Height * 0.03f;

            Vector2 boxSize = new Vector2(Math.Max(messageSize.X, keysSize.X) + 2f * margin,
                messageSize.Y + keysSize.Y + 3f * margin);
            Vector2 boxCorner = (new Vector2(viewport.Width, viewport.Height) - boxSize) / 2f;
            Rectangle box = new Rectangle((int)boxCorner.X, (int)boxCorner.Y, (int)boxSize.X, (int)boxSize.Y);

            Vector2 messagePosition = new Vector2((viewport.Width - messageSize.X) / 2f, boxCorner.Y + margin);
            Vector2 keysPosition = new Vector2((viewport.Width - keysSize.X) / 2f, messagePosition.Y + messageSize.Y + margin);
            byte alpha = TransitionAlpha;

            SpriteBatch spriteBatch = FrameworkCore.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(FrameworkCore.BlankTexture, box, new Color(20, 24, 32, alpha * 7 / 8));
            spriteBatch.DrawString(font, message, messagePosition, new Color(255, 255, 255, (int)alpha), 0f,
                Vector2.Zero, messageScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, keys, keysPosition, new Color(200, 200, 160, (int)alpha), 0f,
                Vector2.Zero, keysScale, SpriteEffects.None, 0f);
            spriteBatch.End();
        }
    }
}

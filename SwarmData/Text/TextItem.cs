using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SwarmData.Text
{
    /// <summary>
    /// A string drawn on screen each frame while it is registered with the
    /// <see cref="TextManager"/>. The colour's alpha is honoured (alpha 0 is invisible).
    /// </summary>
    public class TextItem
    {
        public TextItem()
        {
            Color = Color.White;
            Scale = 1f;
            Visible = true;
        }

        public TextItem(SpriteFont font, string text, int x, int y, Color color)
            : this()
        {
            Font = font;
            Text = text;
            Position = new Vector2(x, y);
            Color = color;
        }

        public SpriteFont Font { get; set; }

        public string Text { get; set; }

        public Color Color { get; set; }

        /// <summary>Top-left corner of the text in screen pixels.</summary>
        public Vector2 Position { get; set; }

        /// <summary>The X of <see cref="Position"/> in whole pixels.</summary>
        public int PosX
        {
            get { return (int)Position.X; }
            set { Position = new Vector2(value, Position.Y); }
        }

        public float Scale { get; set; }

        public bool Visible { get; set; }
    }
}
